/*
 * Holds two string settings read from JSON and converts the register string from hex text into
 * bytes.
 */
using System;

namespace MotorTuning
{
    public class DBCommon
    {
        public string DBSavedVersion { get; set; } = "(null)";
        public string UserSpaceRegisters { get; set; } = "";

        public void LoadJson(System.Text.Json.Nodes.JsonObject node)
        {
            // A missing key leaves the current value, so a fresh object keeps "(null)" and "".
            if (node.ContainsKey("DBSavedVersion"))
            {
                DBSavedVersion = node["DBSavedVersion"].GetValue<string>();
            }
            if (node.ContainsKey("UserSpaceRegisters"))
            {
                UserSpaceRegisters = node["UserSpaceRegisters"].GetValue<string>();
            }
        }

        public byte[] GetUserSpaceRegisters()
        {
            byte[] bytes = null;
            // Convert.FromHexString throws on an odd length or a non-hex character; the catch
            // turns that into a null return, while an empty string yields an empty array.
            try
            {
                bytes = Convert.FromHexString(UserSpaceRegisters);
            }
            catch (Exception)
            {
            }
            return bytes;
        }
    }
}
