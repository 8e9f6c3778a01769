namespace Pos_dk.Fiskaly
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public enum Response16State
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
    public enum Response67Code
    {

        [System.Runtime.Serialization.EnumMember(Value = @"E_TX_UPSERT")]
        E_TX_UPSERT = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"E_TSS_DISABLED")]
        E_TSS_DISABLED = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"E_TSS_NOT_INITIALIZED")]
        E_TSS_NOT_INITIALIZED = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"E_CLIENT_NOT_FOUND")]
        E_CLIENT_NOT_FOUND = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"E_CLIENT_DEREGISTERED")]
        E_CLIENT_DEREGISTERED = 4,

        [System.Runtime.Serialization.EnumMember(Value = @"E_TX_LIMIT_REACHED")]
        E_TX_LIMIT_REACHED = 5,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public enum RetrieveTssResponseState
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
    public enum States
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
    public enum States2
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
    public enum States3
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
    public enum TssInfoResponseState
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
    public enum TssResponseState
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
    public enum TssState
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
    public enum Vat_rate
    {

        [System.Runtime.Serialization.EnumMember(Value = @"NORMAL")]
        NORMAL = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"REDUCED_1")]
        REDUCED_1 = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"SPECIAL_RATE_1")]
        SPECIAL_RATE_1 = 2,

        [System.Runtime.Serialization.EnumMember(Value = @"SPECIAL_RATE_2")]
        SPECIAL_RATE_2 = 3,

        [System.Runtime.Serialization.EnumMember(Value = @"NULL")]
        NULL = 4,
    }
}
