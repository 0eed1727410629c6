/*
 * Plain data holders for report content: an audit entry, a scheduled task window, and a report
 * document made of headed sections. Each field is read and written through a getter method and a
 * matching Set method, with no validation, so a value comes back exactly as it was last stored.
 */
using System;

namespace App.Reports
{
    /// <summary>
    /// Until set, the timestamp is DateTime.MinValue and the author and note are null.
    /// </summary>
    internal class AuditEntry
    {
        DateTime mTimestamp;
        string mAuthor;
        string mNote;

        public DateTime Timestamp() { return mTimestamp; }
        public void SetTimestamp(DateTime value) { mTimestamp = value; }
        public string Author() { return mAuthor; }
        public void SetAuthor(string value) { mAuthor = value; }
        public string Note() { return mNote; }
        public void SetNote(string value) { mNote = value; }
    }

    /// <summary>
    /// No check ties the start to the end or bounds the priority; an unset window has both times at
    /// DateTime.MinValue and priority 0.
    /// </summary>
    internal class TaskWindow
    {
        DateTime mStartTime;
        DateTime mEndTime;
        int mPriority;
        string mName;
        string mDescription;
        string mCode;

        public DateTime StartTime() { return mStartTime; }
        public void SetStartTime(DateTime value) { mStartTime = value; }
        public DateTime EndTime() { return mEndTime; }
        public void SetEndTime(DateTime value) { mEndTime = value; }
        public int Priority() { return mPriority; }
        public void SetPriority(int value) { mPriority = value; }
        public string Name() { return mName; }
        public void SetName(string value) { mName = value; }
        public string Description() { return mDescription; }
        public void SetDescription(string value) { mDescription = value; }
        public string Code() { return mCode; }
        public void SetCode(string value) { mCode = value; }
    }

    internal class ReportDocument
    {
        string mTitle;
        string mSubtitle;
        string mFooter;
        string mCaption;
        /// <summary>
        /// Null until SetSections is called. The setter keeps the caller's array and Sections
        /// returns that same array, so changing an element through either reference changes the
        /// document.
        /// </summary>
        ReportSection[] mSections;

        public string Title() { return mTitle; }
        public void SetTitle(string value) { mTitle = value; }
        public string Subtitle() { return mSubtitle; }
        public void SetSubtitle(string value) { mSubtitle = value; }
        public string Footer() { return mFooter; }
        public void SetFooter(string value) { mFooter = value; }
        public string Caption() { return mCaption; }
        public void SetCaption(string value) { mCaption = value; }
        public ReportSection[] Sections() { return mSections; }
        public void SetSections(ReportSection[] value) { mSections = value; }
    }

    internal class ReportSection
    {
        string mHeading;
        string mBody;

        public string Heading() { return mHeading; }
        public void SetHeading(string value) { mHeading = value; }
        public string Body() { return mBody; }
        public void SetBody(string value) { mBody = value; }
    }
}
