using System.Windows.Controls;
using System.Runtime.Serialization;


namespace ViewProp
{
  /// <summary>
  /// Base class for implementing criteria, T is the parameter class
  /// </summary>
  [DataContract]
  public abstract class Criteria<T, V>
  {
    public static char[] CharSep = { ' ', ',' , ';' };

    [DataMember]
    public bool IsEnabled { get; set; }
    [DataMember]
    public bool IsAnd { get; set; }
    [DataMember]
    public bool IsNot { get; set; }

    /// <summary>
    /// The value a match is tested against; its meaning depends on the subclass.
    /// </summary>
    private T _Params;

    [DataMember]
    public virtual T Params
    {
      get
      {
        return _Params;
      }

      set
      {
        _Params = value;
      }
    }

    protected abstract bool Match(T incoming, V second, string spotType);

    public Criteria()
    {
      IsEnabled = false;
      IsAnd = true;
      IsNot = false;
    }

    /// <summary>
    /// Performs the test
    /// </summary>
    /// <param name="incoming"></param>
    /// <param name="second"></param>
    /// <param name="spotType"></param>
    /// <param name="ands"></param>
    /// <param name="ors"></param>
    /// <param name="haveOrs"></param>
    /// <returns>True to skip out, otherwise false</returns>
    public bool Check(T incoming, V second, string spotType, ref bool ands, ref bool ors, ref bool haveOrs)
    {
      if (IsEnabled)
      {
        bool ret = false;

        if (Match(incoming, second, spotType))
        {
          ret = true;
        }

        // The result is inverted before it is combined, so NOT applies under both AND and OR.
        if (IsNot)
        {
          ret = !ret;
        }

        if (IsAnd)
        {
          ands = ands & ret;

          if (ret == false) // no match, we should just give up here
          {
            return true; // skip out!
          }
        }
        else // OR operator
        {
          ors = ors | ret;
          haveOrs = true;
        }

        return false;
      }
      else
      {
        // A disabled criterion never stops the check and never changes ands or ors.
        return false;
      }
    }
  }
}
