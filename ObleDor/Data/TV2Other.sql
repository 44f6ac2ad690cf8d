-- TV2Other: the claims and orders whose confirmation the partners send, with the procedures
-- that the web services call.
CREATE TABLE claim (inc int PRIMARY KEY, status int, comment nvarchar(max))
CREATE TABLE orders (inc int PRIMARY KEY, claim int, status int)
GO

-- Sets the status of each claim in the comma list @ClaimList.
CREATE PROCEDURE up_SavePartnerConfirmation @ClaimList nvarchar(max), @Status int, @User nvarchar(20),
    @Partpass nvarchar(50), @AutoConfirm int, @OSessionInc int
AS
    UPDATE claim SET status = @Status WHERE ',' + @ClaimList + ',' LIKE '%,' + CAST(inc AS nvarchar(20)) + ',%'
GO

-- Sets the status of each claim in @ClaimList and of each order in @OrderList (comma lists).
CREATE PROCEDURE up_SaveConfirmation @ClaimList nvarchar(max), @OrderList nvarchar(max), @Status int, @User nvarchar(20),
    @Reason int, @Partpass nvarchar(50), @AutoConfirm int, @OSessionInc int
AS
BEGIN
    UPDATE claim SET status = @Status WHERE ',' + @ClaimList + ',' LIKE '%,' + CAST(inc AS nvarchar(20)) + ',%'
    UPDATE orders SET status = @Status WHERE ',' + @OrderList + ',' LIKE '%,' + CAST(inc AS nvarchar(20)) + ',%'
END
GO
