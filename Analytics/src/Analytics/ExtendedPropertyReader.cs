/*
 * Reads named values from the phone's device and user extended-property stores and turns each
 * found value into a StringParameter name/value pair. Both lookup methods report absence through
 * their bool result and share CreateParameter to convert the raw object to text.
 */
namespace Analytics
{
    using System;

    internal class ExtendedPropertyReader
    {
        public static bool TryGetDeviceProperty(string name, out StringParameter parameter)
        {
            object rawValue;
            if (Microsoft.Phone.Info.DeviceExtendedProperties.TryGetValue(name, out rawValue))
            {
                parameter = CreateParameter(name, rawValue);
                return true;
            }
            // On a miss the out parameter is null, so callers must check the result before using
            // it.
            parameter = null;
            return false;
        }

        public static bool TryGetUserProperty(string name, out StringParameter parameter)
        {
            object rawValue;
            if (Microsoft.Phone.Info.UserExtendedProperties.TryGetValue(name, out rawValue))
            {
                parameter = CreateParameter(name, rawValue);
                return true;
            }
            parameter = null;
            return false;
        }

        private static StringParameter CreateParameter(string name, object rawValue)
        {
            string value;
            // A stored null becomes an empty string rather than a missing value, so the lookup
            // still succeeds.
            if (rawValue == null)
            {
                value = string.Empty;
            }
            else if (rawValue.GetType() == typeof(byte[]))
            {
                // The whole byte array is decoded as UTF-8; for example bytes 0x41 0x42 give "AB".
                value = new System.Text.UTF8Encoding().GetString((byte[]) rawValue, 0, ((byte[]) rawValue).Length);
            }
            else
            {
                // Any other type goes through Convert.ToString, so numbers are formatted with the
                // current culture.
                value = Convert.ToString(rawValue);
            }
            return new StringParameter {
                Name = name,
                Value = value
            };
        }
    }
}
