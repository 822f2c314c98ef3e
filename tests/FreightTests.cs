/*
 * Checks how FreightBLL reads rate files into freight bands and prices those bands. Each test
 * writes XML to its own temporary folder with Write and loads it with GetFreightDetails, or builds
 * a band directly with Band, then checks the fields or prices returned. Taken together, the price
 * tests show the order of steps: the weight charge comes from the charge way, then the service
 * charge is added, the discount applied (to the service charge only when the flag is true), fuel
 * added, and the total rounded to cents.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JSON.CalcFreight;
using Xunit;

public class FreightTests
{
    /// <summary>
    /// In this shared file the US band is G1 up to 2000 g, and the RU limit of 0.5 becomes 500 g,
    /// as GetFreightDetails_ReadsEachBand expects.
    /// </summary>
    const string Rates = @"<L I=""7"" R=""10"" A=""300"">
  <C G=""US"" F=""1"" S=""2""><M Mi=""0"" Ma=""2000"" P=""80""/></C>
  <C G=""RU"" F=""3"" S=""5""><M Mi=""0"" Ma=""0.5"" P=""30""/></C>
</L>";

    // Writes a rate file into a new temporary folder and returns its path.
    static string Write(string name, string xml)
    {
        // A fresh folder per call lets tests reuse a file name such as SMT_POST.xml without
        // overwriting each other's files. The reader turns that name into the logistics code.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllText(path, xml);
        return path;
    }

    static FreightDetail Band(ChargeWay way, int min, decimal price, decimal service = 0, decimal fuel = 0, string company = "Smt")
    {
        // MaxWeight is set high so any test weight falls inside the band.
        return new FreightDetail { ChargeWay = way, MinWeight = min, MaxWeight = 100000, Price = price, ServiceCharge = service, FuelCharge = fuel, LogisticsCode = "R_X", CountryCode = "US", LogisticsCompany = company };
    }

    [Fact]
    public void GetFreightDetails_ReadsEachBand()
    {
        List<FreightDetail> details = FreightBLL.GetFreightDetails(Write("SMT_POST.xml", Rates));
        Assert.Equal(new[] { "US", "RU" }, details.Select(d => d.CountryCode));
        FreightDetail us = details[0], ru = details[1];
        // The code and company come from the file name SMT_POST, and the fuel charge of 10 comes
        // from R on the root.
        Assert.Equal((7, "SMT_POST", "Smt", ChargeWay.G1, 0, 2000, 80m, 2m, 10m, 300m), (us.LogisticsId, us.LogisticsCode, us.LogisticsCompany, us.ChargeWay, us.MinWeight, us.MaxWeight, us.Price, us.ServiceCharge, us.FuelCharge, us.AmountLimit.Value));
        Assert.Equal((ChargeWay.Section, 500, 30m, 5m), (ru.ChargeWay, ru.MaxWeight, ru.Price, ru.ServiceCharge));
        // With no S on the country or the band, the service charge is 0.
        Assert.Equal(0m, FreightBLL.GetFreightDetails(Write("SMT_POST.xml", @"<L I=""7""><C G=""US"" F=""1""><M Mi=""0"" Ma=""1"" P=""1""/></C></L>"))[0].ServiceCharge);
    }

    [Fact]
    public void CalcFreights_PricesEachBand()
    {
        // For US, 400 g at 80 per kg is 32, plus service 2 is 34, times 0.8 for discount 8 is
        // 27.2, and 10% fuel makes 29.92. RU is a Section band: 30 plus 5 is 35, discounted to 28,
        // and 30.8 with fuel.
        List<LogisticsFreight> freights = FreightBLL.CalcFreights(FreightBLL.GetFreightDetails(Write("SMT_POST.xml", Rates)), 400, 8, true);
        Assert.Equal(new[] { ("SMT_POST", "US", 400m, 29.92m, false), ("SMT_POST", "RU", 400m, 30.8m, false) },
            freights.Select(f => (f.LogisticsCode, f.CountryCode, f.Weight, f.Freight, f.IsThrid)));
    }

    [Fact]
    public void CalcFreightValue_PricesOneBand()
    {
        FreightDetail us = FreightBLL.GetFreightDetails(Write("SMT_POST.xml", Rates))[0];
        // 1234 g at 80 per kg is 98.72, plus service 2 is 100.72. Discount 10 leaves it unchanged,
        // and 10% fuel gives 110.792, returned as 110.79.
        Assert.Equal(110.79m, FreightBLL.CalcFreightValue(us, 1234, 10, true));
    }

    // Band limits in kg become grams for Section, G1000, ADD100 and ADD500, except in E_EMS.
    [Theory]
    [InlineData("R_X.xml", 3, 2000)]
    [InlineData("R_X.xml", 2, 2000)]
    [InlineData("R_X.xml", 6, 2000)]
    [InlineData("R_X.xml", 7, 2000)]
    [InlineData("R_X.xml", 1, 2)]
    [InlineData("R_X.xml", 4, 2)]
    [InlineData("R_X.xml", 5, 2)]
    [InlineData("E_EMS.xml", 3, 2)]
    public void GetFreightDetails_BandLimitsInGrams(string fileName, int chargeWay, int max)
    {
        FreightDetail d = FreightBLL.GetFreightDetails(Write(fileName, $@"<L I=""1""><C G=""US"" F=""{chargeWay}"" S=""0""><M Mi=""1"" Ma=""2"" P=""1""/></C></L>"))[0];
        Assert.Equal((max / 2, max), (d.MinWeight, d.MaxWeight));
    }

    [Fact]
    public void GetFreightDetails_BandValuesOverride()
    {
        List<FreightDetail> details = FreightBLL.GetFreightDetails(Write("R_X.xml", @"<L I=""1"" R=""10"">
  <C G=""US"" F=""1"" S=""2""><M Mi=""0"" Ma=""1"" P=""1""/><M Mi=""0"" Ma=""1"" P=""1"" S=""3"" R=""20"" F=""4""/><M Mi=""0"" Ma=""1"" P=""1""/></C>
  <C G=""RU"" F=""1"" S=""4""><M Mi=""0"" Ma=""1"" P=""1""/></C>
</L>"));
        // The service charge of 3 set on the second US band also holds for the third, until RU
        // sets its own S of 4.
        Assert.Equal(new[] { 2m, 3m, 3m, 4m }, details.Select(d => d.ServiceCharge));
        // The fuel charge of 20 from the second band stays for every later band, even in the next
        // country.
        Assert.Equal(new[] { 10m, 20m, 20m, 20m }, details.Select(d => d.FuelCharge));
        Assert.Equal(new[] { ChargeWay.G1, ChargeWay.G100, ChargeWay.G1, ChargeWay.G1 }, details.Select(d => d.ChargeWay));
    }

    // The company comes from the file name only when T is true; the code is the bare file name.
    [Theory]
    [InlineData("", "Smt", null)]
    [InlineData(@" T=""false"" A=""""", "Smt", null)]
    [InlineData(@" T=""true"" A=""300""", "CNE", "300")]
    public void GetFreightDetails_FileAttributes(string attributes, string company, string amountLimit)
    {
        FreightDetail d = FreightBLL.GetFreightDetails(Write("CNE_Express_1.xml", $@"<L I=""1""{attributes}><C G=""US"" F=""1"" S=""0""><M Mi=""0"" Ma=""1"" P=""1""/></C></L>"))[0];
        Assert.Equal(("CNE_Express_1", company, amountLimit), (d.LogisticsCode, d.LogisticsCompany, d.AmountLimit?.ToString()));
    }

    [Theory]
    [InlineData(ChargeWay.G1, 0, 1234, 12.34)]
    [InlineData(ChargeWay.G100, 0, 1234, 13)]
    [InlineData(ChargeWay.G500, 501, 1001, 20)]
    [InlineData(ChargeWay.G1000, 0, 1234, 20)]
    [InlineData(ChargeWay.Section, 0, 1234, 10)]
    [InlineData(ChargeWay.ADD100, 500, 730, 30)]
    [InlineData(ChargeWay.ADD500, 500, 1001, 20)]
    public void CalcFreightValue_ChargeWays(ChargeWay way, int min, int weight, double expected)
    {
        // With price 10, G1 charges 1234 g as 12.34, G100 rounds up to 1300 g for 13, G1000 rounds
        // up to 2000 g for 20, and Section charges the flat 10.
        Assert.Equal((decimal)expected, FreightBLL.CalcFreightValue(Band(way, min, 10), weight, 10, true));
    }

    [Fact]
    public void CalcFreights_ChargesMinWeight()
    {
        // 200 g is below the 500 g minimum, so 500 g is charged: 500 g at 10 per kg is 5.
        LogisticsFreight f = FreightBLL.CalcFreights(new List<FreightDetail> { Band(ChargeWay.G1, 500, 10) }, 200)[0];
        Assert.Equal((500m, 5m), (f.Weight, f.Freight));
    }

    [Theory]
    [InlineData(8, true, 48)]
    [InlineData(8, false, 50)]
    [InlineData(0, true, 60)]
    [InlineData(12, true, 60)]
    public void CalcFreightValue_Discount(int discount, bool isServerChargeDiscount, double expected)
    {
        // With price 50 and service 10, the flag discounts both: 60 × 0.8 = 48. Without it, 50 ×
        // 0.8 + 10 = 50. Discounts of 0 and 12 leave 60.
        Assert.Equal((decimal)expected, FreightBLL.CalcFreightValue(Band(ChargeWay.Section, 0, 50, 10), 100, discount, isServerChargeDiscount));
    }

    [Fact]
    public void CalcFreightValue_FuelAfterDiscountAndRounding()
    {
        // The discounted sum is 40 + 10 = 50, and 12% fuel on it gives 56.
        Assert.Equal(56m, FreightBLL.CalcFreightValue(Band(ChargeWay.Section, 0, 50, 10, 12), 100, 8, false));
        // 5 g at 1 per kg is 0.005, which comes back as 0.01.
        Assert.Equal(0.01m, FreightBLL.CalcFreightValue(Band(ChargeWay.G1, 0, 1), 5, 10, true));
    }

    [Fact]
    public void CalcFreights_NoFuelForCainiaoPremiumInRU()
    {
        string path = Write("CAINIAO_PREMIUM.xml", @"<L I=""1"" R=""20""><C G=""RU"" F=""1"" S=""3""><M Mi=""0"" Ma=""2000"" P=""80""/></C><C G=""US"" F=""1"" S=""3""><M Mi=""0"" Ma=""2000"" P=""80""/></C></L>");
        // Both countries start at 80 × 1.234 + 3 = 101.72. RU keeps that, while US adds 20% fuel
        // for 122.06.
        Assert.Equal(new[] { 101.72m, 122.06m }, FreightBLL.CalcFreights(FreightBLL.GetFreightDetails(path), 1234, 10, true).Select(f => f.Freight));
    }

    [Theory]
    [InlineData("Smt", false)]
    [InlineData("SMT", false)]
    [InlineData("CNE", true)]
    public void CalcFreights_IsThrid(string company, bool isThrid)
    {
        // Smt and SMT both count as not third-party.
        Assert.Equal(isThrid, FreightBLL.CalcFreights(new List<FreightDetail> { Band(ChargeWay.Section, 0, 1, company: company) }, 1)[0].IsThrid);
    }
}
