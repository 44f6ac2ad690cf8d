using System;
namespace ObleDor
{
    /// <summary>
    /// Same data as ExtSrvList under different field names, and without the first-child and
    /// first-infant free flags.
    /// </summary>
    [Serializable]
    public struct ExtraService
    {
        public String ExtSrvCode;//Seyahat Ekstrası Kod 
        public String ExtSrvName;//Seyahat Ekstrası Adı 
        public DateTime SellBeginDate;//Satışa Açılış Tarihi 
        public DateTime SellEndDate;//Satışa Kapanış Tarihi 
        public DateTime BeginDate;//Geçerlilik Başlangıç Tarihi 
        public DateTime EndDate;//Geçerlilik Bitiş Tarihi
        public String DateType;//Tarih Davranışı 
        public String PriceType;//Fiyat Davranışı 
        /// <summary>
        /// Zero is both the default and a possible real value.
        /// </summary>
        public int MinStay;//Min. Konaklama Süresi 
        public String Hotel;//Sejour Otel Kod 
        public String HotelName;//Sejour Otel Adı 
        public String Operator;//Sejour Operasyon Kod 
        public String OperatorName;//Sejour Operasyon Adı 
        public String Currency;//Para Birimi
        /// <summary>
        /// Held as double, so rounding caveats apply.
        /// </summary>
        public double AdultPrice;//Yetişkin Fiyatı 
        public int ChdAge1;//Çocuk 1 Yaş 
        public int ChdAge2;//Çocuk 2 Yaş                
        public double ChdPrice;//Çocuk Fiyatı 
        public int InfAge1;//Bebek1 Yaş 
        public int InfAge2;//Bebek2 Yaş 
        public double InfPrice;//Bebek Fiyatı 
        public String SupplierName;   //Tedarikçi Kullanıcı Adı
    }
}
