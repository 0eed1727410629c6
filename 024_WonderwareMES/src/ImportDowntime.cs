/*
 * Replaces the work-period exceptions of facility objects with downtime events read from the MES.
 * importDowntime runs one query for all events, ordered by ent_name and event_time_local. For each
 * row of the model's Ents table, it finds the intelligent object of that name, clears its
 * WorkPeriodExceptions rows and adds one row per event whose ent_name matches the object. Execute
 * shows how many rows were added, or, on any exception, a message about the MES client
 * installation followed by the exception text.
 */
using System;
using System.Windows.Forms;

using GalteZa;
using GalteZa.Extensions;

using FactMES.API.Core;
using Fact.Common;
using FactMES.Client.Common;
using System.Data;

namespace WonderwareMES
{
    /// <summary>
    /// The host calls Execute when the add-in is run; the other properties give its name, icon and
    /// menu placement.
    /// </summary>
    [Obsolete("Replaced by the AVEVA MES Data Importer")]
    public class ImportDowntime : IDesignAddIn, IDesignAddInGuiDetails
    {

        #region IDesignAddIn Members

        public string Name
        {
            get { return "Import Downtime"; }
        }

        public string Description
        {
            get { return "Import Downtime Events from MES"; }
        }

        public System.Drawing.Image Icon
        {
            get
            {
                return WonderwareMES.Properties.Resources.arrow_32;
            }
        }

        /// <summary>
        /// If an exception occurs partway through, the objects already processed keep their
        /// rewritten exceptions.
        /// </summary>
        public void Execute(IDesignContext context)
        {//The add in is being executed so do something
            if (context.ActiveModel != null)
            {
                try
                {
                    int numberOfDowntimeRecords = importDowntime(context.ActiveModel);
                    MessageBox.Show("Number Of Downtime Records = " + numberOfDowntimeRecords.ToString(), this.Name);
                }
                catch (Exception x)
                {
                   MessageBox.Show(
                       "Error Accessing Wonderware MES. Make sure the Wonderware MES Client has been installed." +
                       "  The exception message is:" + Environment.NewLine + Environment.NewLine + x.Message,this.Name);
                   
                }
            }
        }

        /// <summary>
        /// Returns the total number of exception rows added across all objects.
        /// </summary>
        int importDowntime(IModel model)
        {
            int numberOfDowntimeRecords = 0;
            // All events are loaded once and then scanned in full for every object. Their order
            // means each object's rows are added in time order.
            DataSet ds = WonderwareMESUtils.GetSession().GetDSbySQL("select * from Dorvetec_Util_Log_View order by ent_name, event_time_local");

            ITable tblEnts = model.Tables["Ents"];
            if (tblEnts == null)
            {
                throw new Exception("Ents table does not exist in model");
            }
            foreach (IRow row in tblEnts.Rows)
            {
                // Ents rows whose name matches no facility object are skipped.
                IIntelligentObject obj = model.Facility.IntelligentObjects[row.Properties["ent_name"].Value];
                if (obj != null)
                {
                    foreach (IProperty prop in obj.Properties)
                    {
                        // The property is found by comparing names over all of the object's
                        // properties.
                        if (prop.Name == "WorkPeriodExceptions")
                        {
                            IRepeatingProperty rep = prop as IRepeatingProperty;
                            if (rep != null)
                            {
                                //Clear out the existing downtime
                                rep.Rows.Clear();
                            // The rows were cleared above, so an object with no matching events
                            // ends with no exceptions. If a name appears twice in Ents, the object
                            // is refilled a second time and its events are counted twice; for
                            // example, 3 events give a count of 6.
                            foreach(DataRow eventRow in ds.Tables[0].Rows) 
                            {
                                // Exact string comparison against the object's name.
                                if (obj.ObjectName == eventRow["ent_name"].ToString())
                                    {
                                        IRow newRow = rep.Rows.Create();
                                        // Positions 0, 1 and 2 of the new row take start, end and
                                        // reason, in that order. Each value goes through ToString,
                                        // so date values become text in the current culture's
                                        // format.
                                        newRow.Properties[0].Value = eventRow["event_time_local"].ToString();
                                        newRow.Properties[1].Value = eventRow["event_end_time"].ToString();
                                        newRow.Properties[2].Value = eventRow["reas_desc"].ToString();
                                        numberOfDowntimeRecords++;
                                    }
                            }
                        }
                        }
                    }

                }

            }
            return numberOfDowntimeRecords;
        }

        #endregion

        #region IDesignAddInGUIDetails
        public string CategoryName
        {
            get
            {//Specify the menu style category to place this add in
                return "Planning Table Tools";
            }
        }

        public string TabName
        {
            get
            { //Specify the ribbon style category to place this add in
                return "Content";
            }
        }

        public string GroupName
        {
            get
            {//Specify the ribbon style category group this add in
                return "Wonderware";
            }
        }

        #endregion
    }
}
