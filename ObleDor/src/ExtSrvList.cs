using System;
using System.Web;
namespace ObleDor
{
    /// <summary>
    /// Extra-service row whose field comments name the source column each value comes from.
    /// </summary>
    [Serializable]
    public struct ExtSrvList
    {
        public String ExtSrv;//Seyahat Ekstrası Kod (TCHeK_SEK.ExtSrv)
        public String ExtSrvName;//Seyahat Ekstrası Adı (TCHeK_SEK.ExtSrvName)
        public DateTime SellBegDate;//Satışa Açılış Tarihi (TCHeK_SEK.SellBegDate)
        public DateTime SellEndDate;//Satışa Kapanış Tarihi (TCHeK_SEK.SellEndDate)
        public DateTime BegDate;//Geçerlilik Başlangıç Tarihi (TCHeK_SEK.BegDate)
        public DateTime EndDate;//Geçerlilik Bitiş Tarihi (TCHeK_SEK.EndDate)
        public String DateType;//Tarih Seçimi (TCHeK_SEK.DateType)
        public String PrType;//Fiyat Seçimi (TCHeK_SEK.PrType)
        /// <summary>
        /// A MinStay of zero cannot be told apart from an unset value, because int defaults to
        /// zero.
        /// </summary>
        public int MinStay;//Min. Konaklama Süresi (TCHeK_SEK.MinStay)
        public String SeldarioHotel;//Sejour Otel Kod (TCHeK_SEK.Hotel)
        public String SeldarioHotelName;//Sejour Otel Adı (ADOTLER.OTELADI)
        public String SeldarioTurop;//Sejour Operasyon Kod (TCHeK_SEK.Operator)
        public String SeldarioTuropName;//Sejour Operasyon Adı (OPERTUR.OPERADI)
        public String Cur;//Para Birimi (TCHeK_SEK.Curreny)
        /// <summary>
        /// Prices are double, so amounts like 0.1 are not held exactly and sums may drift by
        /// rounding.
        /// </summary>
        public double AdlPrice;//Satış 1 Yetişkin Fiyatı (TCHeK_SEK.AdlPrice)
        /// <summary>
        /// Only one child band and one infant band are carried, unlike the four bands in
        /// ChildPrice.
        /// </summary>
        public Int32 ChdAge1;//Çocuk 1 Yaş (TCHeK_SEK.Chd1Age1)
        public Int32 ChdAge2;//Çocuk 2 Yaş (TCHeK_SEK.Chd1Age2)
        public double ChdPrice;//Satış 1 Çocuk Fiyatı (TCHeK_SEK.Chd1Price)
        /// <summary>
        /// FirstChdFree and FirstInfFree are strings rather than bool, so their values stay as the
        /// source sends them.
        /// </summary>
        public String FirstChdFree;//İlk Çocuk Ücretsiz (TCHeK_SEK.FirstChdFree)
        public Int32 InfAge1;//Bebek1 Yaş (TCHeK_SEK.Inf1Age1)
        public Int32 InfAge2;//Bebek2 Yaş (TCHeK_SEK.Inf1Age2)
        public double InfPrice;//Satış 1 Bebek Fiyatı (TCHeK_SEK.Inf1Price)
        public String FirstInfFree;//İlk Bebek Ücretsiz (TCHeK_SEK.FirstInfFree)
        public String SupplierName;//Tedarikçi Kullanıcı Adı (TCHeK_SEK.SupplierName)
    }
}
