using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;

namespace Pos_dk.Fiskaly
{
  #pragma warning disable // Disable all warnings

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum Data2State
      {
          [System.Runtime.Serialization.EnumMember(Value = @"CREATED")]
          CREATED = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"UNINITIALIZED")]
          UNINITIALIZED = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"INITIALIZED")]
          INITIALIZED = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"DISABLED")]
          DISABLED = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"DELETED")]
          DELETED = 4,
          [System.Runtime.Serialization.EnumMember(Value = @"DEFECTIVE")]
          DEFECTIVE = 5,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum DataState
      {
          [System.Runtime.Serialization.EnumMember(Value = @"CREATED")]
          CREATED = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"UNINITIALIZED")]
          UNINITIALIZED = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"INITIALIZED")]
          INITIALIZED = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"DISABLED")]
          DISABLED = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"DELETED")]
          DELETED = 4,
          [System.Runtime.Serialization.EnumMember(Value = @"DEFECTIVE")]
          DEFECTIVE = 5,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum ExportException
      {
          [System.Runtime.Serialization.EnumMember(Value = @"E_UNEXPECTED")]
          E_UNEXPECTED = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"E_ID_NOT_FOUND")]
          E_ID_NOT_FOUND = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"E_BAD_REQUEST")]
          E_BAD_REQUEST = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"E_INTERNAL")]
          E_INTERNAL = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"E_TRANSACTION_ID_NOT_FOUND")]
          E_TRANSACTION_ID_NOT_FOUND = 4,
          [System.Runtime.Serialization.EnumMember(Value = @"E_NO_DATA_AVAILABLE")]
          E_NO_DATA_AVAILABLE = 5,
          [System.Runtime.Serialization.EnumMember(Value = @"E_TOO_MANY_RECORDS")]
          E_TOO_MANY_RECORDS = 6,
          [System.Runtime.Serialization.EnumMember(Value = @"E_ALREADY_PROCESSING")]
          E_ALREADY_PROCESSING = 7,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum ExportState
      {
          [System.Runtime.Serialization.EnumMember(Value = @"CANCELLED")]
          CANCELLED = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"PENDING")]
          PENDING = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"WORKING")]
          WORKING = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"COMPLETED")]
          COMPLETED = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"ERROR")]
          ERROR = 4,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum ListExportsQuerystringOrder_by
      {
          [System.Runtime.Serialization.EnumMember(Value = @"state")]
          State = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"time_request")]
          Time_request = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"time_start")]
          Time_start = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"time_end")]
          Time_end = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"time_expiration")]
          Time_expiration = 4,
          [System.Runtime.Serialization.EnumMember(Value = @"time_error")]
          Time_error = 5,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum ListTssQueryStringOrder_by
      {
          [System.Runtime.Serialization.EnumMember(Value = @"description")]
          Description = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"state")]
          State = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"time_creation")]
          Time_creation = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"time_init")]
          Time_init = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"time_disable")]
          Time_disable = 4,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum Order_by
      {
          [System.Runtime.Serialization.EnumMember(Value = @"description")]
          Description = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"state")]
          State = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"time_creation")]
          Time_creation = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"time_init")]
          Time_init = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"time_disable")]
          Time_disable = 4,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum Order_by7
      {
          [System.Runtime.Serialization.EnumMember(Value = @"state")]
          State = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"time_request")]
          Time_request = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"time_start")]
          Time_start = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"time_end")]
          Time_end = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"time_expiration")]
          Time_expiration = 4,
          [System.Runtime.Serialization.EnumMember(Value = @"time_error")]
          Time_error = 5,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum Order_by8
      {
          [System.Runtime.Serialization.EnumMember(Value = @"state")]
          State = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"time_request")]
          Time_request = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"time_start")]
          Time_start = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"time_end")]
          Time_end = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"time_expiration")]
          Time_expiration = 4,
          [System.Runtime.Serialization.EnumMember(Value = @"time_error")]
          Time_error = 5,
      }
      

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
      public enum ProcessDataStandardV1ReceiptReceipt_type
      {
          [System.Runtime.Serialization.EnumMember(Value = @"RECEIPT")]
          RECEIPT = 0,
          [System.Runtime.Serialization.EnumMember(Value = @"TRAINING")]
          TRAINING = 1,
          [System.Runtime.Serialization.EnumMember(Value = @"TRANSFER")]
          TRANSFER = 2,
          [System.Runtime.Serialization.EnumMember(Value = @"ORDER")]
          ORDER = 3,
          [System.Runtime.Serialization.EnumMember(Value = @"CANCELLATION")]
          CANCELLATION = 4,
          [System.Runtime.Serialization.EnumMember(Value = @"ABORT")]
          ABORT = 5,
          [System.Runtime.Serialization.EnumMember(Value = @"BENEFIT_IN_KIND")]
          BENEFIT_IN_KIND = 6,
          [System.Runtime.Serialization.EnumMember(Value = @"INVOICE")]
          INVOICE = 7,
          [System.Runtime.Serialization.EnumMember(Value = @"OTHER")]
          OTHER = 8,
          [System.Runtime.Serialization.EnumMember(Value = @"ANNULATION")]
          ANNULATION = 9,
      }
      
}

#pragma warning restore  // Enable all warnings
