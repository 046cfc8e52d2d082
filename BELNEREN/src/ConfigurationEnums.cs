using System;

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.42")]
public enum eConfigurationAction
{
    AddModify = 0,
    Delete = 1,
    Rename = 2,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.42")]
public enum eKeyDataType
{
    @int = 0,
    @string = 1,
    boolean = 2,
    @float = 3,
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "2.0.50727.42")]
public enum eNodeTypes
{
    Input = 0,
    Translation = 1,
    Output = 2,
    All = 3,
}
