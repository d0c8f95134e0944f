/*
 * Writes fixed values under HKEY_LOCAL_MACHINE and switches the guest account on or off, reporting
 * each outcome as a string rather than throwing. The setRegistValue and Restore overloads turn a
 * type name into a RegistryValueKind, open the key for writing and set one value; only
 * setRegistValue flushes afterwards. AllowPZ, DelGX, DelMMGD, SetPath and SetChildPath first check
 * with IsRegeditExist that their key exists under its parent, create it if missing, then call
 * setRegistValue. ForbidPZ, RestorePath and RestoreChildPath call Restore directly and create
 * nothing. The guest methods pass a net user command to RunDosCmd.
 */
using System;
using System.Management;
using System.Security.Principal;
using Microsoft.Win32;
 
namespace Cysafen.Knight.Core.Security
{
    /// <summary>
    /// Applies and reverts registry and account settings. Each method reports "True" on success or
    /// an exception message, never throwing for registry write failures.
    /// </summary>
    public class SecurityOptions
    {
        /// <summary>
        /// Each access builds a new instance; the class keeps no state between calls.
        /// </summary>
        public static SecurityOptions instance {
            get{
                return new SecurityOptions();
            }
        }
        #region setRegistValue
        /// <summary>
        /// Writes one named value under HKEY_LOCAL_MACHINE\path, e.g. parameter
        /// "DisableDomainCreds", value "1" and type "DWord" store the number 1 in that key.
        /// </summary>
        public string setRegistValue(string parameter, string path, string value, string type)
        {
            // A type string not listed below leaves the kind as Unknown.
            RegistryValueKind valueKind = RegistryValueKind.Unknown;
            
            // Matching is exact and case-sensitive, so "dword" or "DWORD" hits no case and keeps
            // the Unknown kind.
            switch(type)
            {
                case "Binary":
                    valueKind = RegistryValueKind.Binary;
                    break;
                case "DWord":
                    valueKind = RegistryValueKind.DWord;
                    break;
                case "ExpandString":
                    valueKind = RegistryValueKind.ExpandString;
                    break;
                case "MultiString":
                    valueKind = RegistryValueKind.MultiString;
                    break;
                case "QWord":
                    valueKind = RegistryValueKind.QWord;
                    break;
                case "String":
                    valueKind = RegistryValueKind.String;
                    break;
                case "Unknown":
                    valueKind = RegistryValueKind.Unknown;
                    break;
            }
            try
            {
            // A missing key makes OpenSubKey return null; the resulting exception is caught and
            // its message returned.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
            {
            // With DWord the string must convert to a number, e.g. "1", or SetValue throws and the
            // message is returned.
            key.SetValue(parameter,value, valueKind);
            // Flush asks the registry to write the key's changes to disk now, not whenever the
            // system would otherwise do so.
            key.Flush();
            }
            // bool.ToString() gives "True", so callers have to compare against that text.
            return true.ToString();
        }
        catch (Exception ex) { return ex.Message; }
     
    }

        /// <summary>
        /// Array overload used for MultiString values; an empty array writes an empty list.
        /// </summary>
        public string setRegistValue(string parameter, string path, string[] value, string type)
        {
            // Same name-to-kind mapping as the string overload; an unlisted or differently cased
            // name stays Unknown.
            RegistryValueKind valueKind = RegistryValueKind.Unknown;
           
           switch(type)
           {
                case "Binary":
                    valueKind = RegistryValueKind.Binary;
                    break;
                case "DWord":
                    valueKind = RegistryValueKind.DWord;
                    break;
                case "ExpandString":
                    valueKind = RegistryValueKind.ExpandString;
                    break;
                case "MultiString":
                    valueKind = RegistryValueKind.MultiString;
                    break;
                case "QWord":
                    valueKind = RegistryValueKind.QWord;
                    break;
                case "String":
                    valueKind = RegistryValueKind.String;
                    break;
                case "Unknown":
                    valueKind = RegistryValueKind.Unknown;
                    break;
            }
            try
            {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
            {
            // With the MultiString kind each array element becomes one entry of the stored string
            // list, in array order.
            key.SetValue(parameter, value, valueKind);
            key.Flush();
            }
            return true.ToString();
        }
        catch (Exception ex) { return ex.Message; }
     
    }
        #endregion

        #region IsRegeditExist
        /// <summary>
        /// Returns true only when the key at path has a direct subkey called name; deeper
        /// descendants are not searched, and path itself is never tested against name.
        /// </summary>
        public bool IsRegeditExist(string name, string path)
        {
            bool flag = false;
            RegistryKey indexKey = Registry.LocalMachine;
            // The parent key is opened for reading and closed after; if it is missing the null key
            // makes GetSubKeyNames throw, and that is not caught here.
            string[] subKeyNames;
            using (RegistryKey key = indexKey.OpenSubKey(path))
            {
                subKeyNames = key.GetSubKeyNames();
            }
            // The loop stops at the first match, so a true result does not depend on how many
            // subkeys follow.
            foreach (string subkeyName in subKeyNames)
            {
                // The subkey name comparison is exact and case-sensitive.
                if (subkeyName == name)
                {
                    flag = true;
                    return flag;
                }
            }
            return flag;
        }
        #endregion

        //恢复

        #region Restore
        public string Restore(string path, string parameter, string value, string type)
        {
            // Restore takes path before parameter, the reverse of setRegistValue, so arguments
            // must be reordered when switching a call from one to the other.
            RegistryValueKind valueKind = RegistryValueKind.Unknown;
            switch(type)
            {
                      case "Binary":
                    valueKind = RegistryValueKind.Binary;
                    break;
                case "DWord":
                    valueKind = RegistryValueKind.DWord;
                    break;
                case "ExpandString":
                    valueKind = RegistryValueKind.ExpandString;
                    break;
                case "MultiString":
                    valueKind = RegistryValueKind.MultiString;
                    break;
                case "QWord":
                    valueKind = RegistryValueKind.QWord;
                    break;
                case "String":
                    valueKind = RegistryValueKind.String;
                    break;
                case "Unknown":
                    valueKind = RegistryValueKind.Unknown;
                    break;
            }
            try
            {
                // Same result strings as setRegistValue, but the key is not flushed here.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
                {
                    key.SetValue(parameter,value, valueKind);
                }
                return true.ToString();
            }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// Array form of Restore, used by RestorePath and RestoreChildPath to write their
        /// MultiString lists back.
        /// </summary>
        public string Restore(string path, string parameter, string[] value, string type)
        {
            RegistryValueKind valueKind = RegistryValueKind.Unknown;
            switch(type)
            {
                  case "Binary":
                    valueKind = RegistryValueKind.Binary;
                    break;
                case "DWord":
                    valueKind = RegistryValueKind.DWord;
                    break;
                case "ExpandString":
                    valueKind = RegistryValueKind.ExpandString;
                    break;
                case "MultiString":
                    valueKind = RegistryValueKind.MultiString;
                    break;
                case "QWord":
                    valueKind = RegistryValueKind.QWord;
                    break;
                case "String":
                    valueKind = RegistryValueKind.String;
                    break;
                case "Unknown":
                    valueKind = RegistryValueKind.Unknown;
                    break;
            }
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
                {
                    key.SetValue(parameter, value, valueKind);
                }
                return true.ToString();
            }
            catch (Exception ex) { return ex.Message; }
        }
        #endregion

        #region AllowGuest
        /// <summary>
        /// "True" is returned once RunDosCmd returns without throwing; this method does not inspect
        /// whether net user itself succeeded.
        /// </summary>
        public string AllowGuest()
        {
            try
            {
                string cmdString = "net user guest /active:yes";
                Common.Utility.Security.RunDosCmd(cmdString);
                return true.ToString();
            }
            catch (Exception ex) { return ex.Message; }

        }
        #endregion

        #region ForbidGuest
        /// <summary>
        /// Mirror of AllowGuest with /active:no, using the same result convention.
        /// </summary>
        public string ForbidGuest()
        {
            try
            {
                string cmdString = "net user guest /active:no";
                Common.Utility.Security.RunDosCmd(cmdString);
                return true.ToString();
            }
            catch (Exception ex) { return ex.Message; }
        }
        #endregion

        #region AllowPZ
        //在指定路径下添加一个注册表项或子健
        public string AllowPZ()
        {
          // ForbidPZ repeats this path and parameter, so the two methods must be changed together
          // to stay a matched pair.
          string path = @"SYSTEM\CurrentControlSet\Control\Lsa";
          // For the Lsa path name is "Lsa" and regTop is "SYSTEM\CurrentControlSet\Control".
          string name = path.Substring(path.LastIndexOf(@"\") + 1).Trim();
          string regTop = path.Substring(0, path.LastIndexOf(@"\")).Trim();
          string parameter = "DisableDomainCreds";
          string value = "1";
          string mytype = "DWord";
          // IsRegeditExist runs outside any try, so if the parent key is missing its exception
          // reaches the caller instead of becoming a returned message.
          if (!IsRegeditExist(name, regTop))
          {
              // The key is created first so that the writable open in setRegistValue does not get
              // null.
              Registry.LocalMachine.CreateSubKey(path);
              
          }
         // DisableDomainCreds is set to 1 here; ForbidPZ writes 0 back.
         return setRegistValue(parameter, path, value, mytype);
         
        }
        #endregion

        #region ForbidPZ
        //恢复禁止凭据存储
        public string ForbidPZ()
        {
            // ForbidPZ creates nothing, so when the Lsa key is absent Restore opens null and
            // returns the resulting exception's message.
            string path = @"SYSTEM\CurrentControlSet\Control\Lsa";
            string parameter = "DisableDomainCreds";
            string value = "0";
            string mytype = "DWord";
            return Restore(path, parameter, value, mytype);
        }
        #endregion

        #region DelGX
        public string DelGX()
        {
            // Here name is "parameters" and regTop ends in "\lanmanserver", so the check looks for
            // parameters directly under lanmanserver.
            string path = @"SYSTEM\CurrentControlSet\Services\lanmanserver\parameters";
            string name = path.Substring(path.LastIndexOf(@"\") + 1).Trim();
            string regTop = path.Substring(0, path.LastIndexOf(@"\")).Trim();
            string parameter = "NullSessionShares";
            // The empty list clears the NullSessionShares list.
            string[] value = new string[0];
            string mytype = "MultiString";
            

            // The key is created only when missing; an existing key, with its other values, is
            // left as it is before the single value is overwritten.
            if (!IsRegeditExist(name, regTop))
            {
                Registry.LocalMachine.CreateSubKey(path);
            }
            return setRegistValue(parameter, path, value, mytype);
        }
        #endregion

        #region DelMMGD
        /// <summary>
        /// Uses the same key and existence check as DelGX but writes NullSessionPipes instead of
        /// NullSessionShares.
        /// </summary>
        public string DelMMGD()
        {
            string path = @"SYSTEM\CurrentControlSet\Services\lanmanserver\parameters";
            string name = path.Substring(path.LastIndexOf(@"\") + 1).Trim();
            string regTop = path.Substring(0, path.LastIndexOf(@"\")).Trim();
            string parameter = "NullSessionPipes";
            // The empty list clears the NullSessionPipes list.
            string[] value = new string[0];
            string mytype = "MultiString";

            // As in DelGX, a missing parent key makes IsRegeditExist throw here, outside the try
            // in setRegistValue.
            if (!IsRegeditExist(name, regTop))
            {
                Registry.LocalMachine.CreateSubKey(path);
            }
            return setRegistValue(parameter, path, value, mytype);
        }
        #endregion

        #region SetPath
        public string SetPath()
        {
            // For this path name is "AllowedExactPaths" and regTop ends in "\winreg", so the check
            // runs against the winreg key.
            string path = @"SYSTEM\CurrentControlSet\Control\SecurePipeServers\winreg\AllowedExactPaths";
            string name = path.Substring(path.LastIndexOf(@"\") + 1).Trim();
            string regTop = path.Substring(0, path.LastIndexOf(@"\")).Trim();
            string parameter = "Machine";
            // An empty array leaves the winreg AllowedExactPaths Machine list with no entries;
            // RestorePath writes the three-entry list back.
            string[] value = new string[0];
            string mytype = "MultiString";
            if (!IsRegeditExist(name, regTop))
            {
                Registry.LocalMachine.CreateSubKey(path);
            }
            return setRegistValue(parameter, path, value, mytype);
        }
        #endregion

        #region RestorePath
        /// <summary>
        /// RestorePath does not create the key, so it returns an exception message if
        /// AllowedExactPaths is absent.
        /// </summary>
        public string RestorePath()
        {
            string path = @"SYSTEM\CurrentControlSet\Control\SecurePipeServers\winreg\AllowedExactPaths";
            string parameter = "Machine";
            // These three paths are the values RestorePath writes back after SetPath emptied the
            // list.
            string[] value = {@"System\CurrentControlSet\Control\ProductOptions",
                             @"System\CurrentControlSet\Control\Server Applications",
                             @"Software\Microsoft\Windows NT\CurrentVersion",};
            string mytype = "MultiString";
            // The array is written in the order shown, replacing whatever list the Machine value
            // held, including the empty one left by SetPath.
            return Restore(path, parameter, value, mytype);
        }
        #endregion

        #region SetChildPath
        public string SetChildPath()
        {
            // Here name is "AllowedPaths" and regTop again ends in "\winreg"; AllowedExactPaths
            // and AllowedPaths are sibling keys under winreg.
            string path = @"SYSTEM\CurrentControlSet\Control\SecurePipeServers\winreg\AllowedPaths";
            string name = path.Substring(path.LastIndexOf(@"\") + 1).Trim();
            string regTop = path.Substring(0, path.LastIndexOf(@"\")).Trim();
            string parameter = "Machine";
            // An empty array leaves the AllowedPaths Machine list empty; RestoreChildPath writes
            // the eleven entries back.
            string[] value = new string[0];
            string mytype = "MultiString";
            if (!IsRegeditExist(name, regTop))
            {
                Registry.LocalMachine.CreateSubKey(path);
            }
            // Only the Machine value is replaced; other values under AllowedPaths stay untouched.
            return setRegistValue(parameter, path, value, mytype);
        }
        #endregion

        #region RestoreChildPath
        /// <summary>
        /// Like RestorePath, this neither checks nor creates the key before Restore opens it.
        /// </summary>
        public string RestoreChildPath()
        {
            string path = @"SYSTEM\CurrentControlSet\Control\SecurePipeServers\winreg\AllowedPaths";
            string parameter = "Machine";
            // These eleven paths are the values RestoreChildPath writes back after SetChildPath
            // emptied the list.
            string[] value = { @"System\CurrentControlSet\Control\Print\Printers",
                                @"System\CurrentControlSet\Services\Eventlog",
                                @"Software\Microsoft\OLAP Server",
                                @"Software\Microsoft\Windows NT\CurrentVersion\Print",
                                @"Software\Microsoft\Windows NT\CurrentVersion\Windows",
                                @"System\CurrentControlSet\Control\ContentIndex",
                                @"System\CurrentControlSet\Control\Terminal Server",
                                @"System\CurrentControlSet\Control\Terminal Server\UserConfig",
                                @"System\CurrentControlSet\Control\Terminal Server\DefaultUserConfiguration",
                                @"Software\Microsoft\Windows NT\CurrentVersion\Perflib",
                                @"System\CurrentControlSet\Services\SysmonLog",};
            string mytype = "MultiString";
            // The eleven entries replace the Machine list in the order listed, so running it twice
            // leaves the same list rather than a doubled one.
            return Restore(path, parameter, value, mytype);
        }
        #endregion
    }
}
