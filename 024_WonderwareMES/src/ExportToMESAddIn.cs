/*
 * Pushes the planned start, finish and entity of scheduled jobs from the active model's Jobs table
 * to the MES. Execute walks the table rows and pairs each with the state row at the same position.
 * It keeps jobs whose state_cd is 1 or 2 and whose three plan values are all set, and hands each
 * to updateSchedulingDates. That method resolves the entity id, builds an UpdateSpecific job
 * command and sends it over a client session. Only successful sends are counted, and the total is
 * shown at the end; any exception while reading the table ends the loop and is shown instead.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using GalteZa;
using GalteZa.Extensions;

using FactMES.API.Core;
using Fact.Common;
using FactMES.Client.Common;

namespace WonderwareMES
{
    /// <summary>
    /// The host calls Execute when the add-in is run, and reads the remaining properties to place
    /// it in its menu and ribbon.
    /// </summary>
    [Obsolete("Replaced by the AVEVA MES Data Exporter")]
    public class ExportToMESAddIn : IDesignAddIn, IDesignAddInGuiDetails
    {

        #region IDesignAddIn Members

        public string Name
        {
            get { return "Export Schedule to MES"; }
        }

        public string Description
        {
            get { return "Export Production Schedule to MES"; }
        }

        public System.Drawing.Image Icon
        {
            get
            {
                return WonderwareMES.Properties.Resources.arrow_32_up;
            }
        }

        /// <summary>
        /// Each job is sent as soon as it is found, so if a later row throws, the jobs already sent
        /// stay updated in the MES and the count message is not shown.
        /// </summary>
        public void Execute(IDesignContext context)
        {//The add in is being executed so do something
            int numberOfJobsUpdated = 0;
            if (context.ActiveModel != null)
            {
                // Incremented before use, so rowCounter - 1 is the zero-based index of the current
                // row; this pairs each row with the StateRows entry at the same position.
                int rowCounter = 0;
                try
                {
                    ITable tblJobs = context.ActiveModel.Tables["Jobs"];
                    if (tblJobs == null)
                    {
                        // Thrown inside the try, so a missing table ends up as a message box and
                        // nothing is sent.
                        throw new Exception("Jobs table does not exist in model");
                    }
                    foreach (IRow row in tblJobs.Rows)
                    {
                        rowCounter++;
                        // A value that does not convert to an int throws here and stops the export
                        // at this row.
                        int state_cd = Convert.ToInt32(row.Properties["state_cd"].Value);
                        // For example, a row with state_cd 3, or one with no plan finish time, is
                        // skipped and not counted.
                        if ((state_cd >= 1 && state_cd <= 2) &&
                            tblJobs.StateRows[rowCounter - 1].StateValues["sched_start_time_local"].PlanValue != null &&
                            tblJobs.StateRows[rowCounter - 1].StateValues["sched_finish_time_local"].PlanValue != null &&
                            tblJobs.StateRows[rowCounter - 1].StateValues["sched_ent_name"].PlanValue != null)
                        {
                            string wo_id = row.Properties["wo_id"].Value;
                            string oper_id = row.Properties["oper_id"].Value;
                            int seq_no = System.Convert.ToInt32(row.Properties["seq_no"].Value);
                            // When true, the update below also sets the job's state_cd to 2.
                            bool firstJob = System.Convert.ToBoolean(row.Properties["first_job"].Value);
                            DateTime st = System.Convert.ToDateTime(
                                tblJobs.StateRows[rowCounter - 1].StateValues["sched_start_time_local"].PlanValue);
                            DateTime et = System.Convert.ToDateTime(
                                tblJobs.StateRows[rowCounter - 1].StateValues["sched_finish_time_local"].PlanValue);

                            string ent_name = System.Convert.ToString(
                                tblJobs.StateRows[rowCounter - 1].StateValues["sched_ent_name"].PlanValue);
                            // seq_no goes through int and back to a string, so text such as "010"
                            // is sent as "10".
                            if (updateSchedulingDates(wo_id, oper_id, seq_no.ToString(), ent_name, st, et, firstJob))
                            {
                                numberOfJobsUpdated++;
                            }
                        }
                    }
                    // The count covers only jobs whose command was sent without an exception.
                    MessageBox.Show(String.Format("Number of jobs updated in Wonderware MES = {0}", numberOfJobsUpdated), this.Name);
                }
                catch (Exception x)
                {
                    MessageBox.Show(x.Message, this.Name);
                }
            }

        }
        /// <summary>
        /// Returns true only when the command was sent. A send failure is shown for that job and
        /// returns false, so the caller goes on with the next job.
        /// </summary>
        private bool updateSchedulingDates(string wo_id, string oper_id, string seq_no,
            string ent_name, DateTime start_time, DateTime end_time, bool firstJob) 
        {
            ClientSession.UIPlatform = UIPlatformType.Winform;       
            // A session is fetched on every call, which means once per exported job.
            ClientSession session = WonderwareMESUtils.GetSession();
            // Takes the ent_id column of the first row in the first table returned for ent_name.
            string ent_id = Ent.GetEntityId(ent_name, null).Tables[0].Rows[0]["ent_id"].ToString();
            
            // An empty id means the job is not sent, and it counts as not updated.
            if (ent_id.Length > 0) // if linked , update the job
            {
                // Invariant culture with a 12-hour pattern, so a time of 14:05:09 is written as
                // 02:05:09 PM after the month/day/year part, whatever the PC's locale.
                string st = start_time.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                string et = end_time.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                // wo_id, oper_id and seq_no identify the job to update; the remaining parameters
                // carry the new schedule.
                XMLExecBuilder jobXML = new XMLExecBuilder(session.SessionId, "job", "UpdateSpecific");
                jobXML.AddParam("wo_id", wo_id);
                jobXML.AddParam("oper_id", oper_id);
                jobXML.AddParam("seq_no", seq_no);
                jobXML.AddParam("sched_start_time_local", st);
                jobXML.AddParam("sched_finish_time_local", et);
                jobXML.AddParam("target_sched_ent_id", ent_id);
                // The entity name is sent in spare1 alongside the resolved id.
                jobXML.AddParam("spare1", ent_name);
                if (firstJob)
                {
                    // Only a first job has its state changed by this command; other jobs keep
                    // their current state.
                    jobXML.AddParam("state_cd", 2);
                }
                try
                {
                    session.SendXMLCmd(jobXML.Xml);
                    return true;
                }
                catch (Exception sendException)
                {
                    // The message names the job's keys so the failing row can be found in the
                    // model.
                    MessageBox.Show("Error With Wo_Id : Oper_id : Seq_No \n" + wo_id + " :  " + oper_id + " : " + seq_no.ToString()+"\n"+ sendException.Message, this.Name);
                    return false;
                }
            }
            else
            {
                return false;
            }


        }


        #endregion

        #region IDesignAddInGUIDetails
        /// <summary>
        /// These three values tell the host where to show the add-in in menu style and ribbon style
        /// layouts.
        /// </summary>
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
