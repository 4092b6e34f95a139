using System.Runtime.Serialization;

namespace ViewProp
{
  /// <summary>
  /// Tests whether the azimuth bearing is in a range
  /// </summary>
  [DataContract]
  public class CriteriaAzmRange : Criteria<double, double>
  {
    [DataMember]
    public double AzmHigh { get; set; }

    protected override bool Match(double azm, double second, string spotType = null)
    {
      bool ret = false;

      if (IsEnabled)
      {
        // Params holds the low edge of the range, and AzmHigh the high edge.
        double low = Params;
        double high = AzmHigh;

        // A range of zero to zero means unset and matches nothing.
        if (low != 0.0 || high != 0.0)
        {
          // For example low 300 and high 60 match 301 to 360 and 0 to 60; the test excludes the
          // low edge and includes the high edge.
          if (low > high) // case if we straddle the 360 point
          {
            ret = true; // match unless we are in the band in between

            if (azm > high && azm <= low)
            {
              ret = false;
            }
          }
          else
          {
            if (azm > low && azm <= high)
            {
              ret = true;
            }
          }
        }
      }

      return ret;
    }
  }
}
