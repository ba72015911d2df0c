/*
 * Reads an appSettings value by key, or null when the key is absent.
 */
using System;
using System.Configuration;

namespace torrelio
{
    public class ConfigUtil
    {
        public static String getAppConfig(String key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
