-- Stand-in for SQL Server: what each PostgreSQL database needs so that it runs the T-SQL
-- built-ins and implicit conversions that the project's SQL uses. Run once per database at start.
CREATE SCHEMA dbo;

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE
AS $$ SELECT statement_timestamp()::timestamp $$;

CREATE FUNCTION isnull(a anycompatible, b anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE
AS $$ SELECT coalesce(a, b) $$;

-- A datetime against a number counts days from 1900-01-01, as in SQL Server.
CREATE FUNCTION ss_days(n numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT timestamp '1900-01-01' + n * interval '1 day' $$;

CREATE FUNCTION isnull(a timestamp, b integer) RETURNS timestamp LANGUAGE sql IMMUTABLE
AS $$ SELECT coalesce(a, ss_days(b)) $$;

CREATE FUNCTION ss_eq(a timestamp, b integer) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT a = ss_days(b) $$;
CREATE OPERATOR = (LEFTARG = timestamp, RIGHTARG = integer, FUNCTION = ss_eq);

-- An int against a varchar converts the varchar to int.
CREATE FUNCTION ss_eq(a integer, b text) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT a = b::integer $$;
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = text, FUNCTION = ss_eq);
CREATE FUNCTION ss_eq(a text, b integer) RETURNS boolean LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT a::integer = b $$;
CREATE OPERATOR = (LEFTARG = text, RIGHTARG = integer, FUNCTION = ss_eq);

-- + between strings concatenates; NULL when either side is NULL.
CREATE FUNCTION ss_concat(a text, b text) RETURNS text LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT a || b $$;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = ss_concat);

CREATE FUNCTION dateadd(part text, n numeric, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE
AS $$ SELECT d + n * ('1 ' || part)::interval $$;

-- The identity that this connection inserted last, as SQL Server's numeric(38,0); NULL before its first insert.
CREATE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE
AS $$ BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;

-- OBJECT_ID('[TempDB.][dbo.]name'): a #name is looked up among this connection's temp tables.
CREATE FUNCTION object_id(name text) RETURNS integer LANGUAGE plpgsql STABLE
AS $$
DECLARE base text := lower(split_part(name, '.', array_length(string_to_array(name, '.'), 1)));
BEGIN
    IF left(base, 1) = '#' THEN
        RETURN to_regclass('pg_temp.' || quote_ident(base))::oid::integer;
    END IF;
    RETURN to_regclass(quote_ident(base))::oid::integer;
END $$;
