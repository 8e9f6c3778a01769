/*
 * Logs the point-of-sale system in to the payment terminal through the Verifone VIM API. Login
 * builds the parameters with CreateLoginParameters and passes them to the API, with this instance
 * as the result listener. The API reports back through OnSuccess, OnFailure or OnTimeout. The
 * parameters combine identity values from GlobalInfo, a gateway user and password from the
 * application's config file, and a fixed set of declared register capabilities.
 */
using System;
using System.Configuration;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Credentials;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;
using System.Windows;
using Pos_dk.Helper;

namespace Pos_dk.Dankort
{
    public class LoginDemo : ILoginResultListener
    {
        public void Login(IVimApi terminalApi)
        {

            // CreateLoginParameters returns null when a builder rejects a value, and that null is
            // passed straight on to terminalApi.Login.
            LoginParameters loginParameters = CreateLoginParameters();
            terminalApi.Login(loginParameters, this);       
        }

        /// <summary>
        /// Builds the login parameters in three steps: proxy software info, then gateway
        /// credentials, then the main LoginParameters that embeds both. An ArgumentException from
        /// any builder is caught and turned into a null result, so callers must handle null.
        /// </summary>
        public LoginParameters CreateLoginParameters()
        {
            LoginParameters returnLoginParameters;
                try
                {
                    var proxySoftwareInformation =
                        new ProxySoftwareInformation.Builder()
                            .ApplicationName(GlobalInfo.EvmeBexPosName)
                            .SoftwareVersion("2.0.0.0c")
                            .Build();

                    // The gateway user id and password come from the appSettings keys
                    // TerminalGatewayUserId and TerminalGatewayPassword. ConfigurationManager
                    // yields null for a key that is missing.
                    var userPassCredentials = new UserPassCredentials.Builder()
                        .UserId(ConfigurationManager.AppSettings["TerminalGatewayUserId"])
                        .Password(ConfigurationManager.AppSettings["TerminalGatewayPassword"])
                        .Build();

                    // Tells the terminal what the register supports: receipts, signature
                    // validation, a large display, input, entry flags and extended receipts, with
                    // English as the language and a 40-character printer line.
                    returnLoginParameters = new LoginParameters.Builder()
                        .EcrId(GlobalInfo.EcrId)
                        .SoftwareManufacturer(GlobalInfo.EvmeBexName)
                        .SoftwareName(GlobalInfo.EvmeBexPosName)
                        .SoftwareVersion("2.0.0.0 build 8")
                        .EcrSerial("MyGlobalUniqueEcrID: " + GlobalInfo.EvmeBexPosName)
                        .AddEcrCapability(EcrCapabilitiesType.Receipt)						
                        .AddEcrCapability(EcrCapabilitiesType.SignatureValidate)			 
                        .AddEcrCapability(EcrCapabilitiesType.DisplayLargeSized)			 
                        .AddEcrCapability(EcrCapabilitiesType.Input)						 
                        .AddEcrCapability(EcrCapabilitiesType.EntryFlags)					 
                        .AddEcrCapability(EcrCapabilitiesType.ReceiptExt)					 
                        .EcrLanguage(LanguageType.English)							
                        .EcrPrinterLineLength(40)											
                        .PrintMerchantInformationFlag(true)								
                        .ProxySoftwareInformation(proxySoftwareInformation)
                        .GatewayLoginCredentials(userPassCredentials)									
                        .Build();

                    return returnLoginParameters;
                }
                catch (ArgumentException)
                {
                    return null;
                }
         }

        /// <summary>
        /// On success the result gives the terminal's manufacturer, software name and version,
        /// serial number, capabilities and global status.
        /// </summary>
        public void OnSuccess(LoginResult result)
        {
            
            var manufacturer = result.TerminalSoftwareManufacturer;
            var softwareName = result.TerminalSoftwareName;
            var softwareVersion = result.TerminalSoftwareVersion;
            var serialNumber = result.TerminalSerialNumber;
            var capabilities = result.TerminalCapabilities;
            var status = result.TerminalGlobalStatus;
           
        }

        public void OnFailure(LoginFailureResult result)
        {          
            var error = result.Error;
            var reason = result.AdditionalReason;        
        }

        public void OnTimeout(TimeoutReason reason)
        {
        }

    }
}
