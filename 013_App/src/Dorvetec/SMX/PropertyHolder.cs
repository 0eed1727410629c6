// The SMX property files name the row that holds a property's values PropertyHolder: it is
// the App's TableRow, which PropertyInstance and PropertyDefinition.CreateInstance take.
global using PropertyHolder = App.Model.TableRow;
