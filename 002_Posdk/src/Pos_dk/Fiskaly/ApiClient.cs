namespace Pos_dk.Fiskaly
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.16.1.0 (NJsonSchema v10.7.2.0 (Newtonsoft.Json v12.0.0.0))")]
    public enum Anonymous4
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
    public enum Anonymous3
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
    public enum Anonymous2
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
    public enum Anonymous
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
}
