/*
 * Record summarising a worker. Its static helpers build readable names from the first, last and
 * known-as names, and convert the numeric id to and from a text code via Base62. The instance
 * methods pass their own fields to these static helpers.
 */
using System;
using Yummy.Hardware;

namespace Yummy.Worker;

public record WorkerSumm( long WorkerId, string FirstName, string LastName, string KnownAs, DateTime DateOfBirth, string PhoneMobile, string Email, DateTimeOffset? CreatedAt )
{
  public const string NoEmailSuffix = "@passport.com";

  public string GetDisplayName( ) => GetDisplayName(FirstName, LastName, KnownAs);

  public string GetShortName( ) => GetShortName(FirstName, LastName, KnownAs);

  /// <summary>
  /// Returns the first non-blank name in the order known-as, first, last. A name made only of
  /// whitespace counts as blank.
  /// </summary>
  public static string GetShortName( string FirstName, string LastName, string KnownAs )
  {
    if ( !string.IsNullOrWhiteSpace(KnownAs) ) return KnownAs;
    if ( !string.IsNullOrWhiteSpace(FirstName) ) return FirstName;
    if ( !string.IsNullOrWhiteSpace(LastName) ) return LastName;
    return "[no name]";
  }

  /// <summary>
  /// The known-as name leads and the real names follow in parentheses. For example, KnownAs "Bo"
  /// with FirstName "Robert" and a blank LastName gives "Bo (Robert)". If all three are blank, it
  /// gives "[no name]".
  /// </summary>
  public static string GetDisplayName( string FirstName, string LastName, string KnownAs )
  {
    var bFirst = !string.IsNullOrWhiteSpace(FirstName);
    var bLast = !string.IsNullOrWhiteSpace(LastName);
    var bKnown = !string.IsNullOrWhiteSpace(KnownAs);

    if ( bFirst )
    {
      if ( bLast )
      {
        if ( bKnown ) return $"{KnownAs} ({FirstName} {LastName})";
        return $"{FirstName} {LastName}";
      }
      else
      {
        if ( bKnown ) return $"{KnownAs} ({FirstName})";
        return $"{FirstName}";
      }
    }
    else if ( bLast )
    {
      if ( bKnown ) return $"{KnownAs} ({LastName})";
      return $"{LastName}";
    }
    else
    {
      if ( bKnown ) return $"{KnownAs}";
      return $"[no name]";
    }
  }

  public string GetWorkerCode( ) => GetWorkerCode(WorkerId);

  public static string GetWorkerCode( long? workerId )
  {
    // A null id gives an empty string instead of a code.
    if ( workerId == null ) return "";
    return Base62.ToString62(workerId.Value);
  }

  public static long? GetWorkerId( string workerCode )
  {
    if ( Base62.Int64TryParseBase62(workerCode, out var wi) ) return wi;
    // Returns null when Base62 cannot parse the code.
    return null;
  }
}
