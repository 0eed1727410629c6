/*
 * Registers two property definition factories, keyed RealProperty and IntegerProperty, each
 * creating a NumericPropertyDefinition with the matching data type. The list is rebuilt on every
 * read, and the explicit IFactoryProvider.Factories returns that same list.
 */
using global::App.Expressions2;
using global::App.Properties;
using global::App.Model;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Collections.Generic;
namespace ValueProviders
{
  internal class NumericPropertyProvider : IFactoryProvider
  {
    public List<FactoryEntry> PropertyDefinitions => new List<FactoryEntry>(new FactoryEntry[] { new FactoryEntry { Key = "RealProperty", Create = (string name) => new NumericPropertyDefinition(name, NumericDataType.Real) }, new FactoryEntry { Key = "IntegerProperty", Create = (string name) => new NumericPropertyDefinition(name, NumericDataType.Integer) } });

    List<FactoryEntry> IFactoryProvider.Factories => PropertyDefinitions;

    public NumericPropertyProvider()
    {
    }
  }
}
