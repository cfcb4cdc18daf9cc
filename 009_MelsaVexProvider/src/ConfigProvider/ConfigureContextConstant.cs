/*
 * Holds six string key names as public static fields; they are not readonly, so any code can
 * reassign them.
 */
using System;

namespace MelsaVex.Provider.ConfigProvider
{
    public class ConfigureContextConstant
    {
        public static String UserName = "User";
        public static String Password = "Password";
        public static String ObjType = "ObjType";
        public static String ClientVersion = "ClientVersion";
        public static String ReflectorIp = "ReflectorIp";
        public static String ReflectorPort = "ReflectorPort";
    }
}
