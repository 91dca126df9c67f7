/*
 * Groups constant strings for a data provider: its name and key, per-framework directory names,
 * .NET Framework runtime versions and provider version numbers.
 */
using System;

namespace TELLAVEL.Data.BrinoNex 
{
  internal class IFXNMPCFGConstants
  {
      internal const String PROVIDER_NAME = "TELLAVEL.Data.GBasedbt";
      internal const String PROVIDER_KEY = "7c307b91aa13d208";
      internal const String PROVIDER_CULTURE = "";
      internal const String VER11_DIR = "netf11";
      internal const String VER20_DIR = "netf20";
      internal const String PROVIDER_SPECIFIC_DIR = "specific";
      /// <summary>
      /// Runtime version strings of .NET Framework 1.1, 2.0 and 4.0.
      /// </summary>
      internal const String FW11_VERSION = "1.1.4322";
      internal const String FW20_VERSION = "2.0.50727";
      internal const String FW40_VERSION = "4.0.30319";
      /// <summary>
      /// Provider version numbers, named with the same 11, 20 and 40 suffixes as the framework
      /// versions above.
      /// </summary>
      internal const String PROVIDERV9_GENERIC11 = "2.81.0.0";
      internal const String PROVIDERV9_GENERIC20 = "3.0.0.2";
      internal const String PROVIDERV9_GENERIC40 = "4.0.0.0";
  }
}
