/*
 * Signs the SAF-T cash transactions. Each record holds the fields the SAF-T file exports for a
 * cashtransaction (register ID = licence, nr, transID, transType, amounts, amount type, employee,
 * customer, date and time) and is signed together with the signature of the previous transaction
 * of the same register ("0" for the first one), so the signatures form a chain that breaks when a
 * stored transaction is changed or removed.
 * The signing certificate is the company's certificate file (CertificateFileName under
 * GlobalInfo.EvmeBexCertificatePath, opened with CertificatePassword).
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Pos_dk.Helper;
using Pos_dk.Models.SAFT;
using Pos_dk.View;

namespace Pos_dk.SAFT
{
    public static class DigitalSignature
    {
        private const char Separator = ';';

        /// <summary>
        /// Builds the cash-transaction record of <paramref name="model"/> and signs it chained on
        /// <paramref name="previousSignature"/> with the signing certificate (RSA, SHA-256). Without a
        /// usable certificate the record is returned unsigned with IsSignatureValid false.
        /// </summary>
        public static SignatureModel SignTransaction(EventCashtransactionModel model, string previousSignature, string license)
        {
            var result = new SignatureModel
            {
                Signature = string.Empty,
                KeyVersion = string.Empty,
                CertificateData = string.Empty,
                ReceiptDataWithOutSignature = BuildReceiptData(model, license),
                IsSignatureValid = false,
            };

            try
            {
                X509Certificate2 certificate = GetCertificate();
                if (certificate == null)
                {
                    GlobalInfo.WriteLog("SignTransaction", "DigitalSignature", "No signing certificate, transaction " + model.TransID + " is not signed.");
                    return result;
                }

                string signedData = (string.IsNullOrEmpty(previousSignature) ? "0" : previousSignature) + Separator + result.ReceiptDataWithOutSignature;
                byte[] data = Encoding.UTF8.GetBytes(signedData);

                using (RSA privateKey = certificate.GetRSAPrivateKey())
                {
                    if (privateKey == null)
                    {
                        GlobalInfo.WriteLog("SignTransaction", "DigitalSignature", "The certificate has no RSA private key.");
                        return result;
                    }
                    byte[] signature = privateKey.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    result.Signature = Convert.ToBase64String(signature);
                }

                result.KeyVersion = certificate.SerialNumber;
                result.CertificateData = Convert.ToBase64String(certificate.Export(X509ContentType.Cert));
                result.IsSignatureValid = true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SignTransaction", "DigitalSignature", ex.Message);
            }
            return result;
        }

        /// <summary>
        /// True when the transactions can be signed: the company does not use SAF-T (nothing is
        /// signed then), or the signing certificate is found and holds an RSA private key.
        /// Otherwise the reason is logged and shown to the user.
        /// </summary>
        public static bool ValidateCertificate()
        {
            if (GlobalInfo.CompanyInfo == null || !GlobalInfo.CompanyInfo.IsSAFT)
            {
                return true;
            }

            string error = null;
            try
            {
                X509Certificate2 certificate = GetCertificate();
                if (certificate == null)
                {
                    error = "The SAF-T signing certificate was not found. Please add the certificate in the settings.";
                }
                else
                {
                    using (RSA privateKey = certificate.GetRSAPrivateKey())
                    {
                        if (privateKey == null)
                        {
                            error = "The SAF-T signing certificate has no RSA private key.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = "The SAF-T signing certificate can not be used: " + ex.Message;
            }

            if (error == null)
            {
                return true;
            }

            GlobalInfo.WriteLog("ValidateCertificate", "DigitalSignature", error);
            new MessageBoxCustom(error, MessageType.Error, MessageButtons.Ok).ShowDialog();
            return false;
        }

        /// <summary>
        /// The record of one cash transaction, in the field order and formats of the SAF-T
        /// cashtransaction element.
        /// </summary>
        private static string BuildReceiptData(EventCashtransactionModel model, string license)
        {
            return string.Join(Separator.ToString(),
                license ?? string.Empty,
                model.Nr.ToString(CultureInfo.InvariantCulture),
                model.TransID.ToString(CultureInfo.InvariantCulture),
                model.TransTypeId.ToString(CultureInfo.InvariantCulture),
                model.TransAmntIn.ToString("0.00", CultureInfo.InvariantCulture),
                model.TransAmntEx.ToString("0.00", CultureInfo.InvariantCulture),
                model.AmntTp == '\0' ? string.Empty : model.AmntTp.ToString(),
                model.EmpID.ToString(CultureInfo.InvariantCulture),
                model.CustSupID.ToString(CultureInfo.InvariantCulture),
                model.TransDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                model.TransDateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
        }

        private static X509Certificate2 GetCertificate()
        {
            var company = GlobalInfo.CompanyInfo;
            string fileName = company?.CertificateFileName;
            string filePath = string.IsNullOrWhiteSpace(fileName) ? null : Path.Combine(GlobalInfo.EvmeBexCertificatePath, fileName);
            if (filePath == null || !File.Exists(filePath))
            {
                return null;
            }
            return new X509Certificate2(filePath, company.CertificatePassword ?? string.Empty,
                X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet);
        }
    }
}
