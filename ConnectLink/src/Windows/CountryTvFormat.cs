/*
 * Pairs a country name with a DvdTvFormat, shown as "name - format"; sorting and equality compare
 * CountryName alone and ignore the format.
 */
using System;
using TaldaVo.ConnectLink.Common;
using TaldaVo.Data;



namespace ConnectLink.Windows
{
    public class CountryTvFormat : IComparable, IEquatable<CountryTvFormat>
    {
        public string CountryName;
        public string EnglishCountryName;
        public DvdTvFormat DvdTvFormat;

        public override string ToString()
        {
            return CountryName + " - " + DvdTvFormat;
        }

        public int CompareTo(object obj)
        {
            // The cast throws for null or for any object that isn't a CountryTvFormat.
            return this.CountryName.CompareTo(((CountryTvFormat)obj).CountryName);
        }

        public bool Equals(CountryTvFormat format)
        {
            return this.CountryName.Equals(format.CountryName);
        }
    }
}
