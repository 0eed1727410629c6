/*
 * Instance type of the StorageArea definition: it holds the repeat group bound from the
 * definition's properties and, when a simulation run starts, builds a StorageGroup as its run
 * space.
 */
namespace App.Storage
{
   internal class ChildStorageLocation : global::App.Elements.Element
   {
      private global::App.Properties.RepeatGroup storageLocation;
      
      public ChildStorageLocation(StorageAreaElement definition, string name, Dorvetec.DorvetecEnums.ElementScope scope)
         : base(definition, name, scope)
      {
      }
      
      
      [global::System.Runtime.CompilerServices.SpecialName]
      public global::App.Properties.RepeatGroup GetStorageLocation()
      {
         return storageLocation;
      }

      [global::System.Runtime.CompilerServices.SpecialName]
      private void SetStorageLocation(global::App.Properties.RepeatGroup value)
      {
         storageLocation = value;
      }
      
      protected override int BindPropertyInstanceReferences(int index)
      {
         // The base binds its own slots first and returns the next unused index; this class takes
         // the slot at that index as its RepeatGroup and returns the index past it, so the cast
         // throws if that slot holds another type.
         index = base.BindPropertyInstanceReferences(index);
         this.SetStorageLocation((global::App.Properties.RepeatGroup)(object)propertyGroup[index++]);
         return index;
      }
      
      public override global::App.Elements.ElementRunSpace CreateElementRunSpace(global::App.Facility.ObjectRunSpace parent, global::AddInRegistry.SimulationRun run)
      {
         return new StorageGroup(parent, run, this);
      }
      
      public override int IconIndex
      {
         get
         {
            return 29;
         }
      }
   }
}
