using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using Environment = Pos_dk.Fiskaly.FiskalyEnvironment;

namespace Pos_dk.Fiskaly
{
    #pragma warning disable // Disable all warnings

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class TssResponse 
    {
        [JsonProperty("certificate", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Certificate { get; set; }

        [JsonProperty("serial_number", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Serial_number { get; set; }

        [JsonProperty("public_key", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Public_key { get; set; }

        [JsonProperty("signature_algorithm", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Algorithm Signature_algorithm { get; set; }

        [JsonProperty("signature_timestamp_format", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TimestampFormat Signature_timestamp_format { get; set; }

        [JsonProperty("transaction_data_encoding", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DataEncoding Transaction_data_encoding { get; set; }

        [JsonProperty("max_number_registered_clients", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Max_number_registered_clients { get; set; }

        [JsonProperty("max_number_active_transactions", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Max_number_active_transactions { get; set; }

        [JsonProperty("supported_update_variants", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SupportedUpdateVariants Supported_update_variants { get; set; }

        [JsonProperty("metadata", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public MetadataResponse Metadata { get; set; }

        [JsonProperty("_id", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.Guid _id { get; set; }
    
        [JsonProperty("_type", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _type { get; set; }

        [JsonProperty("_env", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Environment _env { get; set; }

        [JsonProperty("_version", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _version { get; set; }

        [JsonProperty("time_creation", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Time_creation { get; set; }

        [JsonProperty("admin_puk", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(2147483647, MinimumLength = 10)]
        public string Admin_puk { get; set; }
    
        [JsonProperty("state", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TssResponseState State { get; set; }

        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.RegularExpression("^[A-Za-z0-9 \'()+,-./:=?]{0,100}$")]
        public string Description { get; set; }

        [JsonProperty("signature_counter", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Signature_counter { get; set; }
    
        [JsonProperty("transaction_counter", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Transaction_counter { get; set; }
    
        [JsonProperty("number_registered_clients", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Number_registered_clients { get; set; }

        [JsonProperty("number_active_transactions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Number_active_transactions { get; set; }

        [JsonProperty("time_uninit", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_uninit { get; set; }
    
        [JsonProperty("time_init", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_init { get; set; }
    
        [JsonProperty("time_defective", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_defective { get; set; }
    
        [JsonProperty("time_disable", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_disable { get; set; }
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class RetrieveTssResponse 
    {
        [JsonProperty("certificate", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Certificate { get; set; }

        [JsonProperty("serial_number", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Serial_number { get; set; }

        [JsonProperty("public_key", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Public_key { get; set; }

        [JsonProperty("signature_algorithm", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Algorithm Signature_algorithm { get; set; }

        [JsonProperty("signature_timestamp_format", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TimestampFormat Signature_timestamp_format { get; set; }

        [JsonProperty("transaction_data_encoding", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DataEncoding Transaction_data_encoding { get; set; }

        [JsonProperty("max_number_registered_clients", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Max_number_registered_clients { get; set; }

        [JsonProperty("max_number_active_transactions", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Max_number_active_transactions { get; set; }

        [JsonProperty("supported_update_variants", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SupportedUpdateVariants Supported_update_variants { get; set; }

        [JsonProperty("metadata", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public MetadataResponse Metadata { get; set; }

        [JsonProperty("_id", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.Guid _id { get; set; }
    
        [JsonProperty("_type", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _type { get; set; }

        [JsonProperty("_env", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Environment _env { get; set; }

        [JsonProperty("_version", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _version { get; set; }

        [JsonProperty("time_creation", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Time_creation { get; set; }

        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.RegularExpression("^[A-Za-z0-9 \'()+,-./:=?]{0,100}$")]
        public string Description { get; set; }
    
        [JsonProperty("state", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public RetrieveTssResponseState State { get; set; }

        [JsonProperty("signature_counter", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Signature_counter { get; set; }
    
        [JsonProperty("transaction_counter", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Transaction_counter { get; set; }
    
        [JsonProperty("number_registered_clients", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Number_registered_clients { get; set; }

        [JsonProperty("number_active_transactions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Number_active_transactions { get; set; }

        [JsonProperty("time_uninit", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_uninit { get; set; }
    
        [JsonProperty("time_init", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_init { get; set; }
    
        [JsonProperty("time_defective", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_defective { get; set; }
    
        [JsonProperty("time_disable", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_disable { get; set; }
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class ListTssResponse 
    {
        [JsonProperty("count", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Count { get; set; }

        [JsonProperty("_type", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _type { get; set; }

        [JsonProperty("_env", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Environment _env { get; set; }

        [JsonProperty("_version", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _version { get; set; }

        [JsonProperty("data", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<Data> Data { get; set; } = new System.Collections.ObjectModel.Collection<Data>();
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class ChangeAdminPinRequest 
    {
        [JsonProperty("admin_puk", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [System.ComponentModel.DataAnnotations.StringLength(2147483647, MinimumLength = 10)]
        public string Admin_puk { get; set; }

        [JsonProperty("new_admin_pin", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [System.ComponentModel.DataAnnotations.StringLength(2147483647, MinimumLength = 6)]
        public string New_admin_pin { get; set; }
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class TxResponse 
    {
        [JsonProperty("number", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(-1.7976931348623157E+308, 9007199254740991)]
        public long Number { get; set; }

        [JsonProperty("time_start", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Time_start { get; set; }

        [JsonProperty("client_serial_number", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [System.ComponentModel.DataAnnotations.StringLength(2147483647, MinimumLength = 1)]
        [System.ComponentModel.DataAnnotations.RegularExpression("^[A-Za-z0-9 \'()+,-./:=?]{0,70}$")]
        public string Client_serial_number { get; set; }
    
        [JsonProperty("tss_serial_number", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public byte[] Tss_serial_number { get; set; }
    
        [JsonProperty("state", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TxState State { get; set; }

        [JsonProperty("client_id", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.Guid Client_id { get; set; }
    
        [JsonProperty("schema", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Schema5 Schema { get; set; }

        [JsonProperty("revision", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(1, 9007199254740991)]
        public long Revision { get; set; }

        [JsonProperty("latest_revision", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(1, 9007199254740991)]
        public long Latest_revision { get; set; }

        [JsonProperty("tss_id", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.Guid Tss_id { get; set; }
    
        [JsonProperty("metadata", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public MetadataResponse Metadata { get; set; }

        [JsonProperty("_type", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _type { get; set; }

        [JsonProperty("_id", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.Guid _id { get; set; }
    
        [JsonProperty("_env", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Environment _env { get; set; }

        [JsonProperty("_version", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _version { get; set; }

        [JsonProperty("time_end", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public Nullable<long> Time_end { get; set; }
    
        [JsonProperty("qr_code_data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Qr_code_data { get; set; }
    
        [JsonProperty("log", Required = Required.Always)]
        [Required]
        public Log2 Log { get; set; } = new Log2();
    
        [JsonProperty("signature", Required = Required.Always)]
        [Required]
        public Signature2 Signature { get; set; } = new Signature2();
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class TxListResponse 
    {
        [JsonProperty("count", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Count { get; set; }

        [JsonProperty("_type", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _type { get; set; }

        [JsonProperty("_env", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Environment _env { get; set; }

        [JsonProperty("_version", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _version { get; set; }

        [JsonProperty("data", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<TxResponse> Data { get; set; } = new System.Collections.ObjectModel.Collection<TxResponse>();
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class ExportListResponse 
    {
        [JsonProperty("count", Required = Required.Always)]
        [System.ComponentModel.DataAnnotations.Range(0, 9007199254740991)]
        public long Count { get; set; }

        [JsonProperty("_type", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _type { get; set; }

        [JsonProperty("_env", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Environment _env { get; set; }

        [JsonProperty("_version", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string _version { get; set; }

        [JsonProperty("data", Required = Required.Always)]
        [Required]
        public System.Collections.Generic.ICollection<ExportResponse> Data { get; set; } = new System.Collections.ObjectModel.Collection<ExportResponse>();
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class SubmitBootstrapRequest 
    {
        [JsonProperty("serial_number", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Serial_number { get; set; }

        [JsonProperty("bootstrap_file", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Bootstrap_file { get; set; }

        [JsonProperty("admin_password", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public string Admin_password { get; set; }

        [JsonProperty("entity_id", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.Guid Entity_id { get; set; }

        [JsonProperty("smaers_id", Required = Required.Always)]
        [Required(AllowEmptyStrings = true)]
        public System.Guid Smaers_id { get; set; }

        [JsonProperty("credentials", Required = Required.Always)]
        [Required]
        public Credentials Credentials { get; set; } = new Credentials();
    
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class SubmitBootstrapResponse 
    {
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public class RetrieveBootstrapFileResponse 
    {
    }
}
#pragma warning restore  // Enable all warnings
