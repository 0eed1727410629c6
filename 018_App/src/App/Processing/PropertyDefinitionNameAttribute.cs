namespace Dorvetec.Containers {
  [System.Reflection.Obfuscation(Exclude=true)]
  internal sealed class PropertyDefinitionNameAttribute: System.Attribute {
    string _name;
    public PropertyDefinitionNameAttribute(string name){
      _name = name;
    }
    public string Name {
      get {
        return _name;
      }
    }
  }
}
