/*
 * Builds freight price tables from XML rate files and prices a parcel weight against them.
 * GetFreightDetails reads one file and turns each M band under each C node into a FreightDetail,
 * taking file-level and node-level defaults when a band leaves an attribute out. CalcFreights or
 * CalcFreightValue then price a weight in grams against those details through CalcFreight, which
 * chooses a rounding rule by ChargeWay. CalcFreight then applies the optional discount, the
 * service charge and the fuel surcharge, and wraps the result in a LogisticsFreight.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel.DataAnnotations;

namespace JSON.CalcFreight
{
    public class LogisticsFreight
    {

        /// <summary>
        /// Holds one priced result; the setters are private, so the values are fixed once the
        /// constructor has run.
        /// </summary>
        public LogisticsFreight(string code, string countryCode, decimal weight, decimal freight, decimal discount, string logisticsCompany = "Smt")
        {
            this.LogisticsCode = code;
            this.CountryCode = countryCode;
            this.Weight = weight;
            this.Freight = freight;
            this.Discount = discount;
            this.LogisticsCompany = logisticsCompany;
        }

        public string LogisticsCompany { get; private set; }

        /// <summary>
        /// True for any company other than "smt", compared case-insensitively through ToLower.
        /// </summary>
        public bool IsThrid { get { return this.LogisticsCompany.ToLower() != "smt"; } }

        public string LogisticsCode { get; private set; }

        public string CountryCode { get; private set; }

        public decimal Weight { get; private set; }

        public decimal Freight { get; private set; }

        public decimal Discount { get; private set; }
    }
    public class FreightBLL
    {
        /// <summary>
        /// The root must be an L node carrying I, and every C node needs F and G, or Attributes
        /// returns null and the access throws; numeric attributes that are present but not numbers
        /// throw from Parse.
        /// </summary>
        public static List<FreightDetail> GetFreightDetails(string fileName)
        {

            List<FreightDetail> details = new List<FreightDetail>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(fileName);
            XmlNode node = xmlDoc.SelectSingleNode("L");
            string fuelCharge = node.Attributes["R"]?.Value;//燃油费
            string logisticsId = node.Attributes["I"].Value;
            string isDifferent = node.Attributes["T"]?.Value;
            string amountLimit = node.Attributes["A"]?.Value;//金额上限
            decimal? dAmountLimit = null;
            if (!string.IsNullOrWhiteSpace(amountLimit))
                dAmountLimit = decimal.Parse(amountLimit);
            string logisticsCompany = "Smt";
            // The file name starts after the last slash; both slash styles are path separators.
            int nameStart = fileName.Replace("/", "\\").LastIndexOf("\\") + 1;
            if (!string.IsNullOrWhiteSpace(isDifferent) && bool.Parse(isDifferent))
            {
                // Only when T is true, the company is the file name before its first underscore.
                logisticsCompany = fileName.Substring(nameStart).Split('_')[0];
            }
            XmlNodeList nodes = node.SelectNodes("C");
            foreach (XmlNode n in nodes)
            {
                string chargeWay = n.Attributes["F"].Value;//计费方式
                string service = n.Attributes["S"]?.Value;//服务费
                string country = n.Attributes["G"].Value;//国家
                XmlNodeList innernodes = n.SelectNodes("M");
                foreach (XmlNode innernode in innernodes)
                {
                    string minWeight = innernode.Attributes["Mi"]?.Value;//最小起重
                    string maxWeight = innernode.Attributes["Ma"]?.Value;//最大重量
                    string price = innernode.Attributes["P"]?.Value;//价格
                    string cw = innernode.Attributes["F"]?.Value;//计费方式

                    // service is reset to the C node's S for each country but not between bands,
                    // so a band-level S carries on to later bands of the same country.
                    string bandService = innernode.Attributes["S"]?.Value;//服务费
                    if (!string.IsNullOrWhiteSpace(bandService))
                        service = bandService;
                    FreightDetail detail = new FreightDetail();
                    // The band's F wins over the country's F, and the integer is cast straight to
                    // ChargeWay without any range check.
                    detail.ChargeWay = (ChargeWay)(string.IsNullOrWhiteSpace(cw) ? int.Parse(chargeWay) : int.Parse(cw));
                    detail.CountryCode = country;
                    // The code is the file name between the last slash and ".xml".
                    detail.LogisticsCode = fileName.Substring(nameStart, fileName.IndexOf(".xml") - nameStart);
                    detail.LogisticsId = int.Parse(logisticsId);
                    detail.AmountLimit = dAmountLimit;
                    // fuelCharge is never reset, so once a band sets R, every later band in the
                    // file, in any country, uses that value unless it sets its own.
                    string bandFuelCharge = innernode.Attributes["R"]?.Value;//燃油费
                    if (!string.IsNullOrWhiteSpace(bandFuelCharge))
                        fuelCharge = bandFuelCharge;
                    detail.FuelCharge = string.IsNullOrWhiteSpace(fuelCharge) ? 0 : decimal.Parse(fuelCharge);
                    // For these charge ways, and for codes other than E_EMS, weights are given as
                    // decimals and scaled by 1000 and truncated, so "0.5" becomes 500; other
                    // charge ways must give whole numbers, or int.Parse throws.
                    if ((detail.ChargeWay == ChargeWay.Section || detail.ChargeWay == ChargeWay.G1000 || detail.ChargeWay == ChargeWay.ADD100 || detail.ChargeWay == ChargeWay.ADD500) && detail.LogisticsCode != "E_EMS")
                    {
                        detail.MaxWeight = (int)(decimal.Parse(maxWeight) * 1000);
                        detail.MinWeight = (int)(decimal.Parse(minWeight) * 1000);
                    }
                    else
                    {
                        detail.MaxWeight = int.Parse(maxWeight);
                        detail.MinWeight = int.Parse(minWeight);
                    }
                    detail.Price = decimal.Parse(price);
                    detail.ServiceCharge = string.IsNullOrWhiteSpace(service) ? 0 : decimal.Parse(service);
                    detail.LogisticsCompany = logisticsCompany;
                    detail.FreightFormat = CreateFreightFormat(detail);
                    details.Add(detail);
                }
            }
            return details;
        }

        private static string CreateFreightFormat(FreightDetail detail)
        {
            string format = "";
            switch (detail.ChargeWay)
            {
                case ChargeWay.G1:
                    break;
                case ChargeWay.G100:
                    break;
                case ChargeWay.G500:
                    break;
                case ChargeWay.G1000:
                    break;
                case ChargeWay.Section:
                    break;
            }
            return format;
        }

        /// <summary>
        /// Discount defaults to 100, which falls outside the 0–10 range that CalcFreight treats as
        /// a discount, so by default nothing is discounted.
        /// </summary>
        public static List<LogisticsFreight> CalcFreights(List<FreightDetail> freightDetails, int weight, decimal Discount = 100, bool isServerChargeDiscount = true)
        {
            List<LogisticsFreight> list = new List<LogisticsFreight>();
            foreach (FreightDetail detail in freightDetails)
            {
                LogisticsFreight item = CalcFreight(detail, weight, Discount, isServerChargeDiscount);
                if (item != null)
                    list.Add(item);
            }
            return list;
        }

        public static decimal CalcFreightValue(FreightDetail detail, int weight, decimal discount, bool isServerChargeDiscount)
        {
            // CalcFreight always returns an object, so Freight is read directly.
            return CalcFreight(detail, weight, discount, isServerChargeDiscount).Freight;
        }

        /// <summary>
        /// weight is in grams and is raised to MinWeight when it falls below it; MaxWeight is not
        /// checked here, so choosing the right band is up to the caller.
        /// </summary>
        private static LogisticsFreight CalcFreight(FreightDetail detail, int weight, decimal discount, bool isServerChargeDiscount)
        {

            decimal freight = 0m;
            if (detail.MinWeight > weight)
                weight = detail.MinWeight;//判断最低重量
            if (detail.LogisticsCode == "CAINIAO_PREMIUM" && detail.CountryCode == "RU")
                detail.FuelCharge = 0;
            switch (detail.ChargeWay)
            {
                case ChargeWay.G1:
                    freight = ((decimal)weight / 1000) * detail.Price;
                    break;
                case ChargeWay.G100:
                    // Example: 250 g rounds up to 300, and with Price 10 the freight is 0.3 × 10 =
                    // 3.
                    int weight100 = GetFreightWeight(weight, 100);
                    freight = ((decimal)weight100 / 1000) * detail.Price;
                    break;
                case ChargeWay.G500:
                    // Only the weight above MinWeight is counted, plus one gram, so a weight
                    // exactly at MinWeight still bills one 500 g unit.
                    int weight500 = GetFreightWeight(weight - detail.MinWeight + 1, 500);
                    freight = ((decimal)weight500 / 500) * detail.Price;
                    break;
                case ChargeWay.G1000:
                    int weight1000 = GetFreightWeight(weight, 1000);
                    freight = ((decimal)weight1000 / 1000) * detail.Price;
                    break;
                case ChargeWay.Section:
                    freight = detail.Price;
                    break;
                case ChargeWay.ADD100:
                    // Only the weight above MinWeight is billed, so a weight at MinWeight adds
                    // nothing here and the result is just service and fuel charges.
                    int weightADD100 = GetFreightWeight(weight - detail.MinWeight, 100);
                    freight = ((decimal)weightADD100 / 100) * detail.Price;
                    break;
                case ChargeWay.ADD500:
                    int weightADD500 = GetFreightWeight(weight - detail.MinWeight, 500);
                    freight = ((decimal)weightADD500 / 500) * detail.Price;
                    break;
            }
            // A discount between 0 and 10, exclusive, means tenths, so 8 pays 80%; the flag
            // chooses whether the service charge is discounted too. Example: freight 3, service 2,
            // discount 8, flag true gives (3 + 2) × 8 / 10 = 4; with the flag false it gives 3 ×
            // 0.8 + 2 = 4.4.
            if (discount < 10 && discount > 0)
            {
                if (isServerChargeDiscount)
                    freight = (freight + detail.ServiceCharge) * discount / 10;
                else
                    freight = freight * (discount / 10) + detail.ServiceCharge;
            }
            else
                freight += detail.ServiceCharge;
            // FuelCharge is a percentage of the subtotal after discount and service charge: 4 with
            // FuelCharge 10 becomes 4.4, stored as 4.40.
            if (detail.FuelCharge > 0)
            {
                freight = freight + (freight * detail.FuelCharge / 100);
            }
            freight = Math.Round(freight, 2, MidpointRounding.AwayFromZero);
            // The returned Weight is the weight after the MinWeight clamp, not the weight passed
            // in.
            return new LogisticsFreight(detail.LogisticsCode, detail.CountryCode, weight, freight, discount, detail.LogisticsCompany);
        }

        /// <summary>
        /// Rounds weight up to the next multiple of value, so (250, 100) gives 300 and (300, 100)
        /// stays 300; zero stays zero.
        /// </summary>
        private static int GetFreightWeight(int weight, int value)
        {
            int resultWeight = 0;
            if (weight % value != 0)
                resultWeight = ((weight / value) + 1) * value;
            else
                resultWeight = weight;
            return resultWeight;
        }

    }

    /// <summary>
    /// The numbers are the integers that the F attributes of the rate files hold; they are not in
    /// unit order, since G1000 is 2 while G100 is 4.
    /// </summary>
    public enum ChargeWay
    {
        /// <summary>
        /// 以克计费
        /// </summary>
        [Display(Name = "以克计费")]
        G1 = 1,
        /// <summary>
        /// 以千克计费
        /// </summary>
        [Display(Name = "以千克计费")]
        G1000 = 2,
        /// <summary>
        /// 重量区间计费
        /// </summary>
        [Display(Name = "重量区间计费")]
        Section = 3,
        /// <summary>
        /// 以100克计费
        /// </summary>
        [Display(Name = "以100克计费")]
        G100 = 4,
        /// <summary>
        /// 以500克计费 
        /// </summary>
        [Display(Name = "以500克计费")]
        G500 = 5,
        /// <summary>
        /// 续重100克计费
        /// </summary>
        [Display(Name = "续重100克计费")]
        ADD100 = 6,
        /// <summary>
        /// 续重500克计费 
        /// </summary>
        [Display(Name = "续重500克计费")]
        ADD500 = 7
    }

    /// <summary>
    /// 运费明细
    /// </summary>
    public class FreightDetail
    {
        /// <summary>
        /// Null when the root's A attribute is missing or blank; it is read from the file but not
        /// used in the pricing shown here.
        /// </summary>
        public decimal? AmountLimit
        {
            set;
            get;
        }
        public int LogisticsId
        {
            set;
            get;
        }
        public string LogisticsCompany
        {
            set;
            get;
        }
        public string LogisticsCode
        {
            set;
            get;
        }
        public string CountryCode
        {
            set;
            get;
        }
        public decimal ServiceCharge
        {
            set;
            get;
        }
        /// <summary>
        /// Grams after the loading rules; CalcFreight raises a smaller weight to this value and
        /// measures the ADD and G500 steps from it.
        /// </summary>
        public int MinWeight
        {
            set;
            get;
        }
        public int MaxWeight
        {
            set;
            get;
        }
        /// <summary>
        /// Its meaning follows ChargeWay: a rate per 1000 g for G1, G100 and G1000, per 500 g for
        /// G500 and ADD500, per 100 g for ADD100, and the flat price for Section.
        /// </summary>
        public decimal Price
        {
            set;
            get;
        }
        public string FreightFormat
        {
            set;
            get;
        }
        public ChargeWay ChargeWay
        {
            set;
            get;
        }
        /// <summary>
        /// A percentage added on top of the discounted subtotal; zero or less means no surcharge.
        /// </summary>
        public decimal FuelCharge
        {
            set;
            get;
        }
    }
}
