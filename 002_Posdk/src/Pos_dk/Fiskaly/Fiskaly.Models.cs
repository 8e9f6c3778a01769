// Request and response types of the fiscal signing (SIGN DE v2) API that FiskalyAPI.cs and Dsfinvk.cs use
// beside the generated ones; written in the style of the generated files next to this one, only the
// members the callers use.
namespace Pos_dk.Fiskaly
{
    using System = global::System;

    #pragma warning disable // Disable all warnings

    /// <summary>
    /// Used by Body7.State and Response66.State. The StringEnumConverter on those members writes
    /// and reads the EnumMember text, so FINISHED goes over the wire as "FINISHED", not as the
    /// number 2.
    /// </summary>
    public enum TxState
    {
        [System.Runtime.Serialization.EnumMember(Value = @"ACTIVE")]
        ACTIVE = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"CANCELLED")]
        CANCELLED = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"FINISHED")]
        FINISHED = 2,
    }

    /// <summary>
    /// State sent through Body3 to UpdateTssAsync (PATCH). Only these two values can be expressed
    /// here, serialized as their EnumMember text by the converter on Body3.State.
    /// </summary>
    public enum Body3State
    {
        [System.Runtime.Serialization.EnumMember(Value = @"UNINITIALIZED")]
        UNINITIALIZED = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"INITIALIZED")]
        INITIALIZED = 1,
    }

    /// <summary>
    /// Payment_type of an Amounts_per_payment_type entry. It is written as "CASH" or "NON_CASH"
    /// through the StringEnumConverter on that member.
    /// </summary>
    public enum Amounts_per_payment_typePayment_type
    {
        [System.Runtime.Serialization.EnumMember(Value = @"CASH")]
        CASH = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"NON_CASH")]
        NON_CASH = 1,
    }

    // The enums below type members of the Dsfinvk.cs responses, which no code reads, so they hold no values.
    public enum Algorithm
    {
    }

    /// <summary>
    /// Has no members, so a value kept in a member of this type only carries whatever number the
    /// JSON gives it.
    /// </summary>
    public enum TimestampFormat
    {
    }

    public enum DataEncoding
    {
    }

    public enum SupportedUpdateVariants
    {
    }

    /// <summary>The "_env" of a response. Dsfinvk.cs names it Environment through a using alias, since
    /// a type called Environment here would make System.Environment ambiguous wherever Pos_dk.Fiskaly is imported.</summary>
    public enum FiskalyEnvironment
    {
    }

    public partial class MetadataRequest : System.Collections.Generic.Dictionary<string, string>
    {
    }

    public partial class MetadataResponse : System.Collections.Generic.Dictionary<string, string>
    {
    }

    public partial class ApiKeyAuthentication
    {
        /// <summary>
        /// Both members are Required.Always, so if either is null, FiskalyClient.SendAsync throws a
        /// JsonSerializationException while serializing the body, before any request is sent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("api_key", Required = Newtonsoft.Json.Required.Always)]
        public string Api_key { get; set; }

        [Newtonsoft.Json.JsonProperty("api_secret", Required = Newtonsoft.Json.Required.Always)]
        public string Api_secret { get; set; }
    }

    /// <summary>Authentication response.</summary>
    public partial class Response
    {
        /// <summary>
        /// Required.Always makes a response without access_token fail deserialization, and
        /// FiskalyClient.Deserialize turns that failure into an ApiException.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("access_token", Required = Newtonsoft.Json.Required.Always)]
        public string Access_token { get; set; }
    }

    /// <summary>Authenticate admin.</summary>
    public partial class Body
    {
        /// <summary>
        /// Required, so a null PIN stops AuthenticateAdminAsync at serialization time rather than
        /// at the server.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("admin_pin", Required = Newtonsoft.Json.Required.Always)]
        public string Admin_pin { get; set; }
    }

    /// <summary>Create TSS.</summary>
    public partial class Body2
    {
        /// <summary>
        /// NullValueHandling.Ignore drops "metadata" from the JSON when it is null, so a Body2 with
        /// no metadata serializes to {}.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("metadata", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public MetadataRequest Metadata { get; set; }
    }

    /// <summary>Update TSS.</summary>
    public partial class Body3
    {
        /// <summary>
        /// Required, and written as the EnumMember text of Body3State; a Body3 with no State set
        /// sends UNINITIALIZED, the enum's zero value.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("state", Required = Newtonsoft.Json.Required.Always)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Body3State State { get; set; }

        /// <summary>
        /// Omitted from the JSON when null, like every optional member in these types.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("metadata", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public MetadataRequest Metadata { get; set; }
    }

    /// <summary>Change admin PIN.</summary>
    public partial class Body4
    {
        /// <summary>
        /// Both PUK and new PIN must be non-null, or serialization throws before the PATCH is sent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("admin_puk", Required = Newtonsoft.Json.Required.Always)]
        public string Admin_puk { get; set; }

        [Newtonsoft.Json.JsonProperty("new_admin_pin", Required = Newtonsoft.Json.Required.Always)]
        public string New_admin_pin { get; set; }
    }

    /// <summary>Create client.</summary>
    public partial class Body5
    {
        /// <summary>
        /// Required; the serial number is sent as given, and a null value fails at serialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("serial_number", Required = Newtonsoft.Json.Required.Always)]
        public string Serial_number { get; set; }

        [Newtonsoft.Json.JsonProperty("metadata", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public MetadataRequest Metadata { get; set; }
    }

    /// <summary>Upsert transaction.</summary>
    public partial class Body7
    {
        /// <summary>
        /// Required and written as TxState text; an unset State is ACTIVE, since ACTIVE is the
        /// enum's zero value.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("state", Required = Newtonsoft.Json.Required.Always)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TxState State { get; set; }

        /// <summary>
        /// A Guid is a value type, so this member is always written, and the Required check never
        /// catches an id the caller forgot to set.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("client_id", Required = Newtonsoft.Json.Required.Always)]
        public System.Guid Client_id { get; set; }

        /// <summary>
        /// Omitted when null, so an update that carries only a state change sends no "schema" key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("schema", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Schema Schema { get; set; }

        [Newtonsoft.Json.JsonProperty("metadata", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public MetadataRequest Metadata { get; set; }
    }

    public partial class Schema
    {
        /// <summary>
        /// Optional; when it is null the schema object serializes as {}.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("standard_v1", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ProcessDataStandardV1 Standard_v1 { get; set; }
    }

    public partial class ProcessDataStandardV1
    {
        [Newtonsoft.Json.JsonProperty("receipt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ProcessDataStandardV1Receipt Receipt { get; set; }
    }

    public partial class ProcessDataStandardV1Receipt
    {
        /// <summary>
        /// Required; its enum type comes from the generated files and is written as text by the
        /// converter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("receipt_type", Required = Newtonsoft.Json.Required.Always)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ProcessDataStandardV1ReceiptReceipt_type Receipt_type { get; set; }

        /// <summary>
        /// Initialized to an empty collection, so a new receipt satisfies Required.Always and
        /// writes [] instead of null. Setting it to null makes serialization throw.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("amounts_per_vat_rate", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<Amounts_per_vat_rate> Amounts_per_vat_rate { get; set; } = new System.Collections.ObjectModel.Collection<Amounts_per_vat_rate>();

        /// <summary>
        /// Same rule as Amounts_per_vat_rate: empty by default, and it must not be set to null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("amounts_per_payment_type", Required = Newtonsoft.Json.Required.Always)]
        public System.Collections.Generic.ICollection<Amounts_per_payment_type> Amounts_per_payment_type { get; set; } = new System.Collections.ObjectModel.Collection<Amounts_per_payment_type>();
    }

    public partial class Amounts_per_vat_rate
    {
        /// <summary>
        /// Written as text by the StringEnumConverter; the Vat_rate enum itself lives in the
        /// generated files.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("vat_rate", Required = Newtonsoft.Json.Required.Always)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Vat_rate Vat_rate { get; set; }

        /// <summary>
        /// Held as text, so the serializer passes the caller's formatting through unchanged; the
        /// API receives exactly this string.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("amount", Required = Newtonsoft.Json.Required.Always)]
        public string Amount { get; set; }
    }

    public partial class Amounts_per_payment_type
    {
        [Newtonsoft.Json.JsonProperty("payment_type", Required = Newtonsoft.Json.Required.Always)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Amounts_per_payment_typePayment_type Payment_type { get; set; }

        /// <summary>
        /// Text like the VAT amount, so number formatting rests with whoever fills it in.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("amount", Required = Newtonsoft.Json.Required.Always)]
        public string Amount { get; set; }
    }

    /// <summary>Create TSS response.</summary>
    public partial class Response12
    {
        /// <summary>
        /// Id of the created TSS. It is required, so a response lacking it ends in ApiException.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_id", Required = Newtonsoft.Json.Required.Always)]
        public System.Guid _id { get; set; }

        /// <summary>
        /// Optional: it is null when the response carries no admin_puk.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("admin_puk", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Admin_puk { get; set; }
    }

    /// <summary>Update TSS response.</summary>
    public partial class Response19
    {
    }

    /// <summary>Create client response.</summary>
    public partial class Response31
    {
        [Newtonsoft.Json.JsonProperty("_id", Required = Newtonsoft.Json.Required.Always)]
        public System.Guid _id { get; set; }
    }

    /// <summary>Upsert transaction response.</summary>
    public partial class Response66
    {
        /// <summary>
        /// Id of the transaction as returned by the upsert.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("_id", Required = Newtonsoft.Json.Required.Always)]
        public System.Guid _id { get; set; }

        /// <summary>
        /// State after the upsert, read from its EnumMember text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("state", Required = Newtonsoft.Json.Required.Always)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TxState State { get; set; }

        /// <summary>
        /// Required and typed as a plain long, so the value is kept exactly as the response gives
        /// it, with no date conversion here.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("time_start", Required = Newtonsoft.Json.Required.Always)]
        public long Time_start { get; set; }

        /// <summary>
        /// Nullable, so a response without time_end deserializes to null rather than failing the
        /// Required check.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("time_end", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? Time_end { get; set; }

        /// <summary>
        /// Optional; it is null when the response carries no QR data.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("qr_code_data", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Qr_code_data { get; set; }
    }

    /// <summary>Retrieve export response.</summary>
    public partial class Response84
    {
        /// <summary>
        /// Required; ExportState is defined in the generated files, and a missing or unknown state
        /// fails deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("state", Required = Newtonsoft.Json.Required.Always)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ExportState State { get; set; }
    }

    /// <summary>An entry of a TSS list.</summary>
    public partial class Data
    {
    }

    public partial class Schema5
    {
    }

    public partial class Log2
    {
    }

    public partial class Signature2
    {
    }

    public partial class ExportResponse
    {
    }

    public partial class Credentials
    {
    }
}
#pragma warning restore  // Enable all warnings
