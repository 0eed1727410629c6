namespace Dorvetec.Containers {
  [System.Reflection.Obfuscation(Exclude=true)]
  internal sealed class PropertyDefinitionFactoryAttribute: System.Attribute {
    System.Type _factoryType;
    public PropertyDefinitionFactoryAttribute(System.Type factoryType){
      _factoryType = factoryType;
    }
    public System.Type FactoryType {
      get {
        return _factoryType;
      }
    }
  }
}
