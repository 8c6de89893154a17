using System;
using System.Collections.Generic;
using System.Reflection;

namespace DorraNo.IxlaNex.SDK.Samples.SimpleWireSourcesDisplayConsole
{
  class Product
  {
    public static string Version
    {
      get {
        string ver = String.Empty;

        // Get our name and version without getting physical file information,
        // so that we can change version just by recompiling.
        Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
        string fullName = a.FullName;
        string[] nameVerSplit = fullName.Split(',');
        string versionPrefix = "Version=";
        foreach (string s in nameVerSplit)
        {
          string trimmed = s.Trim();
          if (trimmed.StartsWith(versionPrefix) == true)
          {
            ver = trimmed.Remove(0, versionPrefix.Length);

            break;
          }
        }

        // Stays empty if no part starts with the prefix.
        return ver;
      }
    }

    public static string Name
    {
      get {
        Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
        string fullName = a.FullName;
        string[] nameVerSplit = fullName.Split(',');
        // The first comma-separated part is the simple name.
        return nameVerSplit[0];
      }
    }
  }
}
