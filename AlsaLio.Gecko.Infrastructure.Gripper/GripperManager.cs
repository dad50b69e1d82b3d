/*
 * Turns settings models into comma-separated gripper commands, and turns reply strings back into
 * response models, using the parameter list loaded from the protocol XML. Each send builds its
 * text with GetRequestString, which also embeds a CRC-8 of the parameter values. It then hands the
 * text to the injected client with a timeout and parses the reply with GetResponseModel. Streamed
 * plotting lines arrive through the client's callback, are parsed the same way and are raised as
 * the PlottingDataReceived event. Every async operation catches its own exceptions and reports
 * them as a disconnected model carrying the message.
 */
namespace AlsaLio.Gecko.Infrastructure.Gripper
{
    using NLog.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using AlsaLio.Gecko.Infrastructure.Gripper.Communication;
    using AlsaLio.Gecko.Domain.Models;
    using AlsaLio.Gecko.Infrastructure.Gripper.GripperProtocolSettings;
    using global::AutoMapper;
    using AlsaLio.Gecko.Infrastructure.Gripper.Utils;
    using AlsaLio.Gecko.Domain.Models.Enums;

    public class GripperManager : IGripperManager
    {
        /// <summary>
        /// Parameter names from the XML that GetRequestString writes specially instead of reading
        /// them from the model; Header, Checksum and Footer are also left out of the checksum text.
        /// </summary>
        private const string HeaderParamName = "Header";
        private const string ChecksumParamName = "Checksum";
        private const string FooterParamName = "Footer";
        private const string BaselineParamName = "Baseline";
        /// <summary>
        /// Reply timeout in milliseconds, passed to every Send except the one in ChangeIpConfig,
        /// which waits 7000.
        /// </summary>
        private const int globalTimeOutMilliseconds = 3000;

        private readonly ILoggerService _loggerService;

        private readonly IAsyncClient _asyncClient;

        public event EventHandler<GripperResponseModel> PlottingDataReceived;

        /// <summary>
        /// Hooks the client's plotting callback before any stream can start. It also registers the
        /// map that GetResponseModel needs; AutoMapper.Initialize keeps a flag, so building a
        /// second manager does not register it again.
        /// </summary>
        public GripperManager(ILoggerService loggerService, IAsyncClient asyncClient)
        {
            _loggerService = loggerService;
            _asyncClient = asyncClient;
            _asyncClient.PlottingDataReceiveAction = PlottingDataReceive;
            AutoMapper.Initialize();
        }

        public async Task<GripperResponseModel> SendCommandAsync(string aIpAddress, string port, GripperSettingsModel requestModel)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            try
            {
                // The client's Send runs to completion on the calling thread before
                // Task.FromResult wraps its string. A reply whose field count differs from the XML
                // comes back with only ResponseMessage set.
                string requestString = GetRequestString(requestModel);
                string result = await Task.FromResult(_asyncClient.Send(aIpAddress, port, requestString, globalTimeOutMilliseconds));
                returnModel = GetResponseModel(result);
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        public async Task<GripperResponseModel> SendBaselineCommandAsync(string aIpAddress, string port)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            try
            {
                // Convert.ToInt32(true) is 1, so GetRequestString picks the Baseline state and
                // writes 1 in the Baseline field; every other property keeps its default value.
                GripperSettingsModel model = new GripperSettingsModel()
                {
                    Baseline = Convert.ToInt32(true)
                };
                string requestParams = GetRequestString(model);

                // Unlike the other sends, Task.Run moves the blocking Send onto the thread pool.
                string result = await Task.Run(() => _asyncClient.Send(aIpAddress, port, requestParams, globalTimeOutMilliseconds));
                returnModel = GetResponseModel(result);
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        /// <summary>
        /// Sends the caller's text unchanged and counts any reply, even an empty one, as connected;
        /// the reply is kept raw and not parsed.
        /// </summary>
        public async Task<GripperResponseModel> ConnectToGripper(string ipAddress, string port, string message)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            try
            {
                string result = await Task.FromResult(_asyncClient.Send(ipAddress, port, message, globalTimeOutMilliseconds));
                returnModel.ResponseMessage = result;
                returnModel.IsGripperConnected = true;
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        /// <summary>
        /// Only starts the stream: the bool from the client becomes IsGripperConnected, and the
        /// data itself comes back later through PlottingDataReceive.
        /// </summary>
        public async Task<GripperResponseModel> StartPlottingData(string aIpAddress, string port, GripperSettingsModel requestModel)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            try
            {
                string requestString = GetRequestString(requestModel);
                returnModel.IsGripperConnected = await _asyncClient.StartPlottingData(aIpAddress, port, requestString).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        public async Task<GripperResponseModel> StopPlottingData(string aIpAddress, string port, GripperSettingsModel requestModel)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            try
            {
                string requestString = GetRequestString(requestModel);
                returnModel.ResponseMessage = await _asyncClient.StopPlottingData(aIpAddress, port, requestString);
                returnModel.IsGripperConnected = true;
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        public async Task<GripperResponseModel> LoadError(string ipAddress, string port, string message)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            try
            {
                // StartLoadingErrorLogs returns a task. Task.FromResult wraps it, the first await
                // unwraps that inner task, and the second await waits for the log text.
                Task<string> response = await Task.FromResult(_asyncClient.StartLoadingErrorLogs(ipAddress, port, message));
                returnModel.ResponseMessage = await response;
                returnModel.IsGripperConnected = true;
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        public async Task<GripperResponseModel> ClearError(string ipAddress, string port, string clearMessage, string loadMessage)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            try
            {
                // Sends the clear command first, then reloads the log; the model returned is the
                // one LoadError builds, holding the log read after clearing.
                string res = await Task.FromResult(_asyncClient.Send(ipAddress, port, clearMessage, globalTimeOutMilliseconds));
                returnModel.ResponseMessage = res;
                returnModel = await LoadError(ipAddress, port, loadMessage);
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        public async Task<GripperResponseModel> ChangeIpConfig(string ipAddress, string port, string message)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            try
            {
                // Waits 7000 ms here instead of the shared 3000 ms.
                string result = await Task.FromResult(_asyncClient.Send(ipAddress, port, message, 7000));
                returnModel.ResponseMessage = result;
                returnModel.IsGripperConnected = true;
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        public void Disconnect()
        {
            _asyncClient.Disconnect();
        }

        /// <summary>
        /// Called when [plotting data received].
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        protected virtual void OnPlottingDataReceived(GripperResponseModel protocol)
        {
            PlottingDataReceived?.Invoke(this, protocol);
        }

        /// <summary>
        /// Walks the XML parameters in Index order and appends one comma-terminated field for each.
        /// Only the Footer gets no trailing comma, so it must carry the highest Index for the text
        /// to end without one. For example, Baseline 0 and GripperMode 2 in the In state give
        /// header,-1,2,checksum,footer. Returns an empty string when the XML did not load or the
        /// model is null.
        /// </summary>
        private string GetRequestString(GripperSettingsModel requestModel)
        {
            string request = string.Empty;

            GeckoGripperProtocolSettings protocolSettings = GripperProtocolSettings.GripperProtocolSettings.Instance.ProtocolSettings;

            if (protocolSettings != null && protocolSettings.ProtocolParameters != null && requestModel != null)
            {
                IOrderedEnumerable<ProtocolParameter> orderedProperties = protocolSettings.ProtocolParameters.OrderBy(l => l.Index);

                string checksum = GetChecksumFromRequest(requestModel);

                // Baseline wins over cleaning: a model with both Baseline and CleanDigital at 1 is
                // sent in the Baseline state. GetChecksumFromRequest repeats this choice, so the
                // two must stay in step.
                GeckoGripperEnum.ActiveState activeState = GeckoGripperEnum.ActiveState.In;
                if (requestModel.Baseline == 1)
                {
                    activeState = GeckoGripperEnum.ActiveState.Baseline;
                }
                else if (requestModel.CleanDigital == 1)
                {
                    activeState = GeckoGripperEnum.ActiveState.Cleaning;
                }

                foreach (ProtocolParameter item in orderedProperties)
                {
                    switch (item.Name)
                    {
                        case HeaderParamName:
                            request += $"{GetParameterValueByActiveState(item, activeState)},";
                            break;
                        case ChecksumParamName:
                            request += $"{checksum},";
                            break;
                        case FooterParamName:
                            request += GetParameterValueByActiveState(item, activeState);
                            break;
                        case BaselineParamName:
                            // Written straight from the model whatever the parameter's
                            // ActiveState: 1 gives 1, and any other value, such as 0 or 2, gives
                            // -1.
                            request += $"{(requestModel.Baseline == 1 ? 1 : -1)},";
                            break;
                        default:
                            request += $"{GetPropertyValueByActiveState(item, requestModel, activeState)},";
                            break;
                    }
                }

                return request;
            }
            return string.Empty;
        }

        /// <summary>
        /// Picks the XML text for the Header or Footer that matches the state. Any state other than
        /// Baseline or Cleaning uses the In text, and a null parameter gives an empty string.
        /// </summary>
        private string GetParameterValueByActiveState(ProtocolParameter protocolParameter, GeckoGripperEnum.ActiveState activeState)
        {
            string parameterValue = string.Empty;
            if (protocolParameter != null)
            {
                switch (activeState)
                {
                    case GeckoGripperEnum.ActiveState.Baseline:
                        parameterValue = protocolParameter.Baseline;
                        break;
                    case GeckoGripperEnum.ActiveState.Cleaning:
                        parameterValue = protocolParameter.Cleaning;
                        break;
                    default:
                        parameterValue = protocolParameter.In;
                        break;
                }
            }
            return parameterValue;
        }

        /// <summary>
        /// Returns -1 when the parameter belongs to another state. Otherwise it returns the model
        /// property with the same name, after three adjustments: a missing property or a null value
        /// falls back to the XML DefaultValue, enums become their underlying integer, and bools
        /// become 1 or 0, so a true flag is written as 1 rather than True.
        /// </summary>
        private object GetPropertyValueByActiveState(ProtocolParameter protocolParameter, GripperSettingsModel requestModel, GeckoGripperEnum.ActiveState activeState)
        {
            if (protocolParameter.ActiveState == activeState)
            {
                object value = new List<PropertyInfo>(requestModel.GetType().GetProperties()).FirstOrDefault(l => l.Name == protocolParameter.Name)?.GetValue(requestModel, null);

                if (value == null)
                {
                    value = protocolParameter.DefaultValue; // gets default value from corresponding xml
                }
                else if (value.GetType().BaseType == typeof(Enum))
                {
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                }
                else if (value is bool)
                {
                    value = (bool)value == true ? 1 : 0;
                }

                return value;
            }
            return -1;
        }

        /// <summary>
        /// Joins the values of every parameter except Header, Checksum and Footer, in Index order
        /// and with no separators, then hashes the ASCII text into two hex digits. For example,
        /// values 0, 2 and -1 become 02-1 before hashing.
        /// </summary>
        private string GetChecksumFromRequest(GripperSettingsModel requestModel)
        {
            string checksumString = string.Empty;
            try
            {
                IOrderedEnumerable<ProtocolParameter> orderedProperties = GripperProtocolSettings.GripperProtocolSettings.Instance.ProtocolSettings.ProtocolParameters
                        ?.Where(l => l.Name != HeaderParamName && l.Name != ChecksumParamName && l.Name != FooterParamName)
                        .OrderBy(l => l.Index);

                GeckoGripperEnum.ActiveState activeState = GeckoGripperEnum.ActiveState.In;
                if (requestModel.Baseline == 1)
                {
                    activeState = GeckoGripperEnum.ActiveState.Baseline;
                }
                else if (requestModel.CleanDigital == 1)
                {
                    activeState = GeckoGripperEnum.ActiveState.Cleaning;
                }

                foreach (ProtocolParameter item in orderedProperties)
                {
                    checksumString += GetPropertyValueByActiveState(item, requestModel, activeState);
                }

                return Crc8.Compute(checksumString);
            }
            catch (Exception ex)
            {
                _loggerService.Error(ex.Message);
            }
            return checksumString;
        }

        /// <summary>
        /// Does the same join over a parsed reply. A parameter with no matching property adds -1, a
        /// null property value adds the XML DefaultValue, and the joined text is hashed to two hex
        /// digits.
        /// </summary>
        private string GetChecksumFromResponse(GeckoGripperProtocol responseModel)
        {
            string checksumString = string.Empty;
            try
            {
                IOrderedEnumerable<ProtocolParameter> orderedProperties = GripperProtocolSettings.GripperProtocolSettings.Instance.ProtocolSettings.ProtocolParameters
                    ?.Where(l => l.Name != HeaderParamName && l.Name != ChecksumParamName && l.Name != FooterParamName)
                    .OrderBy(l => l.Index);

                IList<PropertyInfo> propertyInfos = new List<PropertyInfo>(responseModel.GetType().GetProperties());

                foreach (var parameter in orderedProperties)
                {
                    PropertyInfo propertyInfo = propertyInfos.FirstOrDefault(l => l.Name == parameter.Name);
                    object value = propertyInfo?.GetValue(responseModel, null);
                    if (propertyInfo != null)
                    {
                        checksumString += value != null ? value : parameter.DefaultValue;
                    }
                    else
                    {
                        checksumString += $"{-1}";
                    }
                }

                return Crc8.Compute(checksumString);
            }
            catch (Exception ex)
            {
                _loggerService.Error(ex.Message);
            }
            return checksumString;
        }

        /// <summary>
        /// Fills a GeckoGripperProtocol only when the comma-split field count equals the number of
        /// XML parameters; otherwise the model carries just the raw text. Each parameter's Index
        /// picks its field, so the Indexes must run from 0 to count-1. Convert.ChangeType turns
        /// each field into the property's type. A field that does not parse, such as text in an int
        /// field, lands in the catch and marks the gripper as disconnected.
        /// </summary>
        private GripperResponseModel GetResponseModel(string responseString)
        {
            GripperResponseModel returnModel = new GripperResponseModel();
            returnModel.ResponseMessage = responseString;
            try
            {
                if (!string.IsNullOrEmpty(responseString))
                {
                    string[] responseParams = responseString.Split(new char[] { ',' });

                    GeckoGripperProtocol protocol = new GeckoGripperProtocol();
                    IOrderedEnumerable<ProtocolParameter> orderedProperties = GripperProtocolSettings.GripperProtocolSettings.Instance?.ProtocolSettings?.ProtocolParameters?.OrderBy(l => l.Index);
                    // For example, a 25-field reply against 25 XML parameters is parsed, while 24
                    // fields leave GeckoGripperResponseModel unassigned.
                    if (responseParams.Length == orderedProperties.ToList().Count)
                    {   
                        IList<PropertyInfo> propertyInfos = new List<PropertyInfo>(protocol.GetType().GetProperties());

                        foreach (var parameter in orderedProperties)
                        {
                            PropertyInfo propertyInfo = propertyInfos.FirstOrDefault(l => l.Name == parameter.Name);
                            // Parameters with no property of the same name are skipped.
                            propertyInfo?.SetValue(protocol, Convert.ChangeType(responseParams[parameter.Index], propertyInfo.PropertyType), null);
                        }

                        // Relies on the map that AutoMapper.Initialize registers in the
                        // constructor.
                        returnModel.GeckoGripperResponseModel = Mapper.Map<GeckoGripperProtocol, GeckoGripperResponseModel>(protocol);
                        returnModel.IsGripperConnected = true;
                    }                    
                }
            }
            catch (Exception ex)
            {
                returnModel.IsGripperConnected = false;
                returnModel.ErrorMessage = ex.Message;
                _loggerService.Error(ex.Message);
            }
            return returnModel;
        }

        /// <summary>
        /// Runs once for each streamed line. GetResponseModel already turns parse errors into model
        /// fields, so this catch mainly keeps exceptions thrown by event subscribers from reaching
        /// the client.
        /// </summary>
        private void PlottingDataReceive(string response)
        {
            try
            {
                OnPlottingDataReceived(GetResponseModel(response));
            }
            catch (Exception ex)
            {
                _loggerService.Error(ex.Message);
            }
        }
    }
}
