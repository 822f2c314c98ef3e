using System;
using System.Collections.Generic;
using System.Linq;
using JSON.CalcFreight;

// Plays the caller's part: keeps, from each rate file, the first band of the country that holds the
// weight, and prices the parcel against all the kept bands in one call.
if (args.Length < 4)
{
    Console.Error.WriteLine("usage: <country> <grams> <discount> <rate file>...");
    return 1;
}
string country = args[0];
int grams = int.Parse(args[1]);
decimal discount = decimal.Parse(args[2]);
List<FreightDetail> bands = new List<FreightDetail>();
foreach (string fileName in args.Skip(3))
{
    FreightDetail band = FreightBLL.GetFreightDetails(fileName).FirstOrDefault(d => d.CountryCode == country && d.MaxWeight >= grams);
    if (band != null)
        bands.Add(band);
}
foreach (LogisticsFreight f in FreightBLL.CalcFreights(bands, grams, discount))
    Console.WriteLine($"{f.LogisticsCode} {f.LogisticsCompany} third-party={f.IsThrid} {f.CountryCode} {f.Weight} g {f.Freight}");
return 0;
