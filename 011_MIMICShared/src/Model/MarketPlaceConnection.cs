/*
 * Holds the settings of one marketplace server connection and decides whether two of them refer to
 * the same user on the same LDS server.
 */
using System;

namespace MIMICShared.Model
{
   public class MarketPlaceConnection
   {
      /// <summary>
      /// Matches on UserName and LDSServerUrl only, ignoring case; a null other gives false.
      /// Password, Desc and the other properties play no part, so two entries that differ only in
      /// Desc count as the same.
      /// </summary>
      public bool IsSameConnection(MarketPlaceConnection other)
      {
         if (other == null)
         {
            return false;
         }

         if (!this.UserName.Equals(other.UserName, StringComparison.CurrentCultureIgnoreCase))
         {
            return false;
         }

         if (!this.LDSServerUrl.Equals(other.LDSServerUrl, StringComparison.CurrentCultureIgnoreCase))
         {
            return false;
         }

         return true;
      }

      public string RtdServerUrl { get; set; }
      public string LDSServerUrl { get; set; }
      public string UserName { get; set; }
      public string Password { get; set; }
      public string Desc { get; set; }
      public int Frequency { get; set; } = 1;
      public bool IsDefault { get; set; }

   }
}
