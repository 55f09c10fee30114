/*
 * Reads and writes values under the HKEY_LOCAL_MACHINE key Software\<Root>. In a name, the part
 * after the last backslash is the value name and the part before it is a subkey path.
 * getRegKeyFromLocalMachine splits the name this way and opens or creates that subkey writable,
 * and the indexer then gets or sets the value. Failures are written to Trace, never thrown.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;

namespace Utility
{
    public class MyReg
    {
        /// <summary>
        /// Key field reused by the constructor, the indexer and Delete; on success each use closes
        /// it before returning.
        /// </summary>
        RegistryKey rKey;
        string sRootName;
        public MyReg(string Root)
        {
            sRootName = @"Software\" + Root;
            // Passing "" maps to the root key itself, so the constructor makes sure
            // Software\<Root> exists, then closes the key.
            rKey = getRegKeyFromLocalMachine("");
            if (rKey != null)
                rKey.Close();
        }
        public object this[string name]
        {
            get
            {
                try
                {
                    // Example: "A\B\C" has its last backslash at index 3, so the value name is
                    // Substring(4, 1) = "C", read from key Software\<Root>\A\B.
                    int ilIndexOf = name.LastIndexOf(@"\");
                    rKey = getRegKeyFromLocalMachine(name);
                    object objValue;
                    if (ilIndexOf != -1)
                        objValue = rKey.GetValue(name.Substring(ilIndexOf + 1, name.Length - ilIndexOf - 1));
                    else
                        objValue = rKey.GetValue(name);

                    rKey.Close();
                    return objValue;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                    // Any failure, including a null key from getRegKeyFromLocalMachine, returns ""
                    // rather than null.
                    return "";
                }
            }
            set
            {
                try
                {
                    int ilIndexOf = name.LastIndexOf(@"\");
                    rKey = getRegKeyFromLocalMachine(name);
                    if (ilIndexOf != -1)
                        rKey.SetValue(name.Substring(ilIndexOf + 1, name.Length - ilIndexOf - 1), value);
                    else
                        rKey.SetValue(name, value);
                    rKey.Close();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Unlike the indexer, this treats the whole name as a key path; nothing is stripped.
        /// </summary>
        public void CreateEntry(string name)
        {
            RegistryKey rkPath;
            rkPath = Registry.LocalMachine.OpenSubKey(sRootName + @"\" + name, true);
            if (rkPath == null)
                rkPath = Registry.LocalMachine.CreateSubKey(sRootName + @"\" + name);            
            rkPath.Close();
        }
        public RegistryKey getRegKeyFromLocalMachine(string name)
        {
            try
            {
                RegistryKey rkPath;
                // Drops the last segment, which the indexer uses as the value name; a name without
                // a backslash maps to the root key.
                int ilIndexOf = name.LastIndexOf(@"\");
                if (ilIndexOf != -1)
                    name = name.Substring(0, ilIndexOf);
                else
                    name = "";

                // Opened writable so the indexer's setter can use the same key.
                rkPath = Registry.LocalMachine.OpenSubKey(sRootName + @"\" + name, true);
                if (rkPath == null)
                    rkPath = Registry.LocalMachine.CreateSubKey(sRootName + @"\" + name);
                return rkPath;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return null;
            }
        }
        public void Delete(string name)
        {            
            try
            {
                rKey = Registry.LocalMachine;
                // Removes the named key with all its subkeys; a failure, such as a missing key,
                // goes to Trace.
                rKey.DeleteSubKeyTree(this.sRootName + @"\" + name);
                rKey.Close();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            
        }
    }
}
