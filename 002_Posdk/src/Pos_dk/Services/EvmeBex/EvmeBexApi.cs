/*
 * Handles licensing for the point-of-sale app. It imports an encrypted licence line from a file
 * into local storage, then checks or obtains an activation from a remote service and stores the
 * reply. ValidationLicense is the main path: it first calls ReadFromDalFileToDalTable, then
 * validates the stored record online, and falls back to AutoGenerateTrialLicess when the service
 * returns nothing. AddSubscribtion registers a rental activation from user input and shows a
 * dialog for each outcome. Each request sends the hardware combination id joined by '|' to an
 * activation type name, encrypted with StringCipher, and replies are decrypted and split on '|'.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Services.DALVARIO;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Pos_dk.Services.EvmeBex
{
    public class EvmeBexApi
    {
        /// <summary>
        /// Data-access and service helpers, each created once in the constructor and used by every
        /// method below.
        /// </summary>
        private readonly GetData _getData;
        private readonly UpdateData _updateData;
        private readonly GlobalFunctions _globalFunctions;
        private readonly DALVARIOApi _dalvaRioApi;

        public EvmeBexApi()
        {
            _getData = new GetData();
            _updateData = new UpdateData();
            _globalFunctions = new GlobalFunctions();
            _dalvaRioApi = new DALVARIOApi();
        }

        /// <summary>
        /// Return Number
        /// 0 Error
        /// -1 No Internet Connection Date In Bottom Line
        /// Otherwise the application id
        /// </summary>
        /// <returns></returns>
        public async Task<int> ValidationLicense()
        {
            try
            {
                // Runs before the connection check, so a licence file on disk is imported into the
                // local table even when the machine is offline.
                await ReadFromDalFileToDalTable();

                // -1 tells callers the machine is offline, while 0 is kept for the exception path
                // below.
                if (!_globalFunctions.CheckInternetConnection())
                    return -1;

                // Lookup key built from hardware values; the returned record's ApplicationId and
                // ActivationTypeId drive the rest of the method.
                DalModel infoModel = new DalModel
                {
                    Date = GlobalInfo.Hardware.PcFolderDate,
                    SerialNumber = GlobalInfo.Hardware.PcSerialNumber,
                    MotherboardId = GlobalInfo.Hardware.PcMotherboardId,
                    ApplicationIdName = GlobalInfo.EvmeBexPosName
                };
                var dal = await _getData.DalAsync(infoModel);


                // The stored type id is cast back to the enum so that its name, not its number, is
                // sent; e.g. combination id X with type Trial gives the plain text "X|Trial"
                // before encryption.
                string request = StringCipher.Encrypt(GlobalInfo.Hardware.CombinationId + "|" + ((SupportedActivationTypes)dal.ActivationTypeId).ToString());

                string responseText = await _dalvaRioApi.ValidatePosAsync(request, dal.ApplicationId);

                // A non-empty reply is stored as the new key with counts 0, and the third '|'
                // field, if present, is kept as the spare value.
                if (!string.IsNullOrEmpty(responseText))
                {
                    string[] values = StringCipher.Decrypt(responseText).Split('|');
                    string spare = "";
                    if (values.Length > 2)
                    {
                        spare = values[2];
                    }
                    await _updateData.DalAsync(responseText, 0, 0, spare);
                }
                else
                {
                    // An empty reply triggers a trial attempt; its bool result is ignored.
                    await AutoGenerateTrialLicess();
                }

                // Returns the id from the record looked up above, even if the update or trial step
                // changed the stored data since.
                return dal.ApplicationId;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ValidationLicense", "EvmeBexApi", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Requests a trial activation at most once per computer. It returns false when offline,
        /// when the computer record already marks a trial, when the reply contains "error", or when
        /// any step throws.
        /// </summary>
        public async Task<bool> AutoGenerateTrialLicess()
        {
            try
            {
                if (!_globalFunctions.CheckInternetConnection())
                    return false;

                if ((await _getData.ComputerByNameAsync()).IsGotTrialVersion)
                    return false;

                // A culture name with no region (a neutral culture) makes RegionInfo throw, which
                // ends in the outer catch with false.
                RegionInfo selectedCountry = new RegionInfo(CultureInfo.CurrentCulture.Name);
                string countryName = selectedCountry.DisplayName;
                string hostName = Dns.GetHostName();
                string publicIp = "";
                using (HttpClient client = new HttpClient())
                {
                    publicIp = await client.GetStringAsync("https://api.ipify.org");
                }

                // Four-item registration payload: host name, country display name, public IP from
                // api.ipify.org, and the fixed source tag "auto".
                List<string> postData = new List<string>();
                postData.Add(hostName);
                postData.Add(countryName);
                postData.Add(publicIp);
                postData.Add("auto");
                try
                {
                    string request = StringCipher.Encrypt(GlobalInfo.Hardware.CombinationId + "|" + SupportedActivationTypes.Trial.ToString());
                    string response = await _dalvaRioApi.AddPosAsync(postData, request);
                    // Checked before decryption and case-insensitive, so a reply containing
                    // "Error" also fails.
                    if (response.ToLower().Contains("error"))
                        return false;

                    string[] values = StringCipher.Decrypt(response)?.Split('|');

                    // Needs at least six fields: index 3 is the activation type name, 5 the POS
                    // count, and 2 the spare value. With fewer fields nothing is stored, but the
                    // method still returns true.
                    if (values != null && values.Length > 5)
                    {
                        int activationType = (int)(SupportedActivationTypes)System.Enum.Parse(typeof(SupportedActivationTypes), values[3]);
                        int posCount = Convert.ToInt32(values[5]);
                        string spare = values[2].ToString();

                        var responseText = StringCipher.Decrypt(response);

                        await _updateData.DalAsync(response, posCount, activationType, spare);
                        // Marks the computer so that later calls stop at the IsGotTrialVersion
                        // check.
                        await _updateData.ComputerGotTrialAsync();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("AutoGenerateTrialLicess", "EvmeBexApi", ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AutoGenerateTrialLicess", "EvmeBexApi", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// messageName must hold the keys m1 to m4 (offline, missing field, success, empty reply).
        /// A missing key throws KeyNotFoundException, and m1 and m2 are read outside the try.
        /// </summary>
        public async Task<bool> AddSubscribtion(string registrarionNo, string companyName, string email, string phoneNo, Dictionary<string, string> messageName)
        {
            if (!_globalFunctions.CheckInternetConnection())
            {
                new MessageBoxCustom(messageName["m1"] ?? "", MessageType.Info, MessageButtons.Ok).ShowDialog();
                return false;
            }

            if (string.IsNullOrEmpty(registrarionNo) || string.IsNullOrEmpty(companyName) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(phoneNo))
            {
                new MessageBoxCustom(messageName["m2"] ?? "", MessageType.Info, MessageButtons.Ok).ShowDialog();
                return false;
            }

            List<string> postData = new List<string>();
            postData.Add(registrarionNo);
            postData.Add(companyName);
            postData.Add(email);
            postData.Add(phoneNo);
            try
            {

                string request = StringCipher.Encrypt(GlobalInfo.Hardware.CombinationId + "|" + SupportedActivationTypes.Rent.ToString());
                string response = await _dalvaRioApi.AddPosAsync(postData, request);
                if (!string.IsNullOrWhiteSpace(response))
                {
                    // This reply uses a different layout from the trial reply: field 0 is the POS
                    // quantity and field 1 the activation type name.
                    string[] values = StringCipher.Decrypt(response).Split('|');
                    int posQuantity = TryParse.ReturnIntFromText(values[0]);
                    int activationType = (int)(SupportedActivationTypes)System.Enum.Parse(typeof(SupportedActivationTypes), values[1]);
                    // The spare value is PcFolderDate parsed as a 64-bit integer times 1704; a
                    // non-numeric date throws into the catch below.
                    await _updateData.DalAsync(response, posQuantity, activationType, ((Int64.Parse(GlobalInfo.Hardware.PcFolderDate) * 1704)).ToString() ?? "");

                    // Notifies listeners of "EnableLogin" with a null payload before the success
                    // dialog.
                    Messenger.Send("EnableLogin", null);

                    new MessageBoxCustom(messageName["m3"] ?? "", MessageType.Info, MessageButtons.Ok).ShowDialog();
                    return true;
                }
                else
                {
                    new MessageBoxCustom(messageName["m4"] ?? "", MessageType.Info, MessageButtons.Ok).ShowDialog();
                    return false;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddSubscribtion", "EvmeBexApi", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Imports the first line of the file at EvmeBexDalPath. The line is decrypted and split on
        /// '|' and needs at least six fields: 0 motherboard id, 1 serial, 2 date, 3 activation type
        /// name, 5 application id. The raw encrypted line itself is kept as ApplicationKey.
        /// </summary>
        private async Task ReadFromDalFileToDalTable()
        {
            if (!File.Exists(GlobalInfo.EvmeBexDalPath))
                return;

            DalModel dalModel = new DalModel();
            try
            {
                using (StreamReader file = File.OpenText(GlobalInfo.EvmeBexDalPath))
                {
                    string cipher = "";
                    cipher = file.ReadLine();
                    if (!string.IsNullOrWhiteSpace(cipher))
                    {
                        // If the line is blank or has fewer than six fields, the model passed on
                        // below stays empty.
                        string[] values = StringCipher.Decrypt(cipher)?.Split('|');
                        if (values != null && values.Length > 5)
                        {
                            dalModel.MotherboardId = values[0];
                            dalModel.SerialNumber = values[1];
                            dalModel.Date = values[2];
                            dalModel.ActivationTypeId = (int)(SupportedActivationTypes)System.Enum.Parse(typeof(SupportedActivationTypes), values[3]);
                            dalModel.ApplicationId = TryParse.ReturnIntFromText(values[5]);
                            dalModel.ApplicationIdName = GlobalInfo.EvmeBexPosName;
                            dalModel.ApplicationKey = cipher;
                        }
                    }
                }

                // The file is deleted only when the returned record has a positive Id; otherwise
                // it stays for the next call.
                if ((await _getData.DalAsync(dalModel)).Id > 0)
                    File.Delete(GlobalInfo.EvmeBexDalPath);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ReadFromDalFileToDalTable", "EvmeBexApi", ex.Message);
                // Unlike ValidationLicense's own catch, errors here are also shown to the user,
                // and the caller continues.
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
    }
}
