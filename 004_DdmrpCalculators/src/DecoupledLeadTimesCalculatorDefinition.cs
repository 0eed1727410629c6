/*
 * Registers the decoupled lead times calculator with the host, supplying a fixed display name, a
 * description and icon from resources, a constant identifier, and a factory that builds a new
 * DecoupledLeadTimesCalculator for each context.
 */
using DdmrpCalculators.Properties;
using GalteZa.Extensions;
using System;
using System.Drawing;

namespace DdmrpCalculators
{
   [RequiresGetLocalTableRecords]
   public class DecoupledLeadTimesCalculatorDefinition : IGridDataImporterDefinition
   {
      public string Name
      {
         get
         {
            return "Decoupled Lead Times Calculator";
         }
      }

      public string Description
      {
         get
         {
            return Resources.Description_DecoupledLeadTimesCalculator;
         }
      }

      public Image Icon
      {
         get
         {
            return Resources.Image_DecoupledLeadTimes;
         }
      }

      public Guid UniqueID
      {
         get
         {
            return Guid;
         }
      }

      /// <summary>
      /// Declares nothing, so the schema is left empty.
      /// </summary>
      public void DefineSchema(IGridDataSchema schema)
      {
      }

      public IGridDataImporter CreateInstance(IGridDataImporterContext context)
      {
         return new DecoupledLeadTimesCalculator(context);
      }

      /// <summary>
      /// UniqueID returns this constant, so the identity stays the same from run to run.
      /// </summary>
      private static readonly Guid Guid = new Guid("{4812d1d1-8702-4131-8dee-aab37bd4f2ca}");
   }
}
