/*
 * Persists a GripperSettingsModel as XML and rebuilds one either from disk or from the protocol's
 * parameter defaults. Saving writes to a path the caller gives, but loading always reads the
 * shared FilePathsConfig.FilePath, so that path must be set first. Defaults are applied by
 * matching each protocol parameter to a model property of the same name and converting its value
 * through CustomConvert. Every public method catches all exceptions, logs only the message, and
 * reports failure as false or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using AlsaLio.Gecko.Domain.Models;
using AlsaLio.Gecko.Infrastructure.FileSystem.Config;
using AlsaLio.Gecko.Infrastructure.Gripper.GripperProtocolSettings;
using AlsaLio.Gecko.Infrastructure.NLog.Interfaces;

namespace AlsaLio.Gecko.Infrastructure.FileSystem
{
    public class GripperGeckoFileManager: IFileSystemManager
    {
        private readonly ILoggerService _loggerService;

        public GripperGeckoFileManager(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public bool SaveGripperGeckoSettings(GripperSettingsModel settings, string filePath)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(GripperSettingsModel));
                // StreamWriter creates the file or overwrites an existing one, and disposing it
                // flushes the XML before true is returned.
                using (TextWriter writer = new StreamWriter(filePath))
                {
                    serializer.Serialize(writer, settings);
                }
                return true;
            }
            catch (Exception ex)
            {
                _loggerService.Error(ex.Message);
                return false;
            }
        }

        public GripperSettingsModel LoadGripperGeckoSettings()
        {
            GripperSettingsModel settings = null;
            try
            {
                var deserializer = new XmlSerializer(typeof(GripperSettingsModel));
                // A missing file logs nothing and yields null, the same result as a failed read,
                // so callers cannot tell the two apart.
                if (File.Exists(FilePathsConfig.FilePath))
                {
                    using (TextReader reader = new StreamReader(FilePathsConfig.FilePath))
                    {
                        settings = (GripperSettingsModel)deserializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerService.Error(ex.Message);
            }
            return settings;
        }

        public GripperSettingsModel LoadDefaultGripperGeckoSettings()
        {
            // Created before the try, so if the protocol has no parameters the model keeps its own
            // initial values.
            GripperSettingsModel settings = new GripperSettingsModel();

            try
            {
                var gripperSettings = GripperProtocolSettings.Instance.ProtocolSettings;

                if (gripperSettings?.ProtocolParameters != null)
                {
                    IList<PropertyInfo> props = new List<PropertyInfo>(settings.GetType().GetProperties());

                    foreach (var parameter in gripperSettings.ProtocolParameters)
                    {
                        // Names must match exactly and case-sensitively, and unmatched parameters
                        // are skipped. With a duplicate name, the last value wins.
                        PropertyInfo prop = props.FirstOrDefault(l => l.Name == parameter.Name);
                        if (prop != null)
                        {
                            prop.SetValue(settings, CustomConvert(parameter.DefaultValue, prop.PropertyType), null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerService.Error(ex.Message);
                // One failed conversion discards all values already applied, so callers get null
                // rather than a half-filled model.
                settings = null;
            }
            return settings;
        }

        private object CustomConvert(object value, Type targetType)
        {
            // Numeric text becomes a bool: "0" gives false, and "1" or "2.5" gives true, parsed in
            // the current culture.
            if (targetType == typeof(bool) || targetType == typeof(bool?))
            {
                if (value is string && decimal.TryParse((string)value, out decimal iValue))
                {
                    return iValue != 0;
                }
            }

            // A null default throws here, and the caller turns that into a null result.
            Type sourceType = value.GetType();

            TypeConverter sourceConverter = TypeDescriptor.GetConverter(sourceType);

            // Tries the source converter, then the target converter, then Convert.ChangeType,
            // which throws if no conversion exists.
            if (sourceConverter.CanConvertTo(targetType))
            {
                return sourceConverter.ConvertTo(value, targetType);
            }

            TypeConverter destinationConverter = TypeDescriptor.GetConverter(targetType);

            if (destinationConverter.CanConvertFrom(sourceType))
            {
                return destinationConverter.ConvertFrom(value);
            }

            return Convert.ChangeType(value, targetType);
        }
    }
}
