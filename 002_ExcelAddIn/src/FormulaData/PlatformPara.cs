/*
 * Static holder shaped like protocol-buffer generated code: registering extensions adds nothing to
 * the given registry, and the descriptor stays null.
 */
using Google.ProtocolBuffers;
using pb = global::Google.ProtocolBuffers;
using scg = global::System.Collections.Generic;

namespace ExcelAddIn.FormulaData
{
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class PlatformPara
  {
    #region Extension registration
    public static void RegisterAllExtensions(pb::ExtensionRegistry registry)
    {
    }
    #endregion
    #region Static variables
    internal static readonly object Descriptor = null;
    #endregion

  }
}
