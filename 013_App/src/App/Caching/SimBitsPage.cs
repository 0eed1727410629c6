/*
 * Builds an HTML catalogue page of SimBits, opens the project behind a clicked link, and writes a
 * CSV copy of the same entries to the user's Documents folder. EnumerateSimBits lazily opens each
 * file the host window lists and yields only the named entries whose key and version also appear
 * in the file's SimBit info list. BuildPageBody runs the CSV export, then enumerates again to
 * group the entries by keyword into HTML, which BuildPageBytes splices into an embedded template.
 * GetPageStreamAsync caches the resulting bytes in pageBytes, so the build runs until one call has
 * completed and later calls reuse the bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.ListViews;
using App.Model;
using App.ResourceLocations;
using Commands;
using Containers;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using AddInDataSource = AddInRegistry.AddInDataSource;
using Editing;
using Engine;
using App.Support2;

namespace App.Caching
{
    /// <summary>
    /// Implements ISelectionProvider only in form: every selection member returns null or false, so
    /// this page never exposes or accepts a selected object.
    /// </summary>
    internal class SimBitsPage : ISelectionProvider
    {
        private ProjectController controller;
        /// <summary>
        /// Encoded page produced by the first completed GetPageStreamAsync call; while it is null,
        /// each call rebuilds the page and rescans every file.
        /// </summary>
        private byte[] pageBytes;

        public SimBitsPage(ProjectController controller)
        {
            this.controller = controller;
        }

        private void ExportSimBitsCsv()
        {
            // The export is skipped unless the engine's f() returns ProcessState.Cancelled.
            if (controller.GetEngine().f() != ProcessState.Cancelled)
            {
                return;
            }

            // StreamWriter with only a path overwrites any existing SimBitsData.csv, so each
            // export replaces the previous file rather than appending to it.
            using (var writer = new StreamWriter(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SimBitsData.csv")))
            {
                foreach (var sim in this.EnumerateSimBits())
                {
                    var rowFields = new List<string>();

                    // Each row has seven fields in a fixed order: key, name, keywords,
                    // contributors, description, project name, version; a null value becomes an
                    // empty field so the columns stay aligned.
                    rowFields.Add(CsvEscaping.A(sim.GetKey().ToString(), ',') ?? "");
                    rowFields.Add((sim.GetName() != null ? CsvEscaping.A(sim.GetName(), ',') : null) ?? "");
                    
                    // Keywords are joined with ", " before escaping, so the whole list lands in
                    // one CSV field; for {Flow, Heat} the field text is "Flow, Heat".
                    var keywordsJoined = string.Join(", ", sim.GetKeywords() ?? Enumerable.Empty<string>());
                    rowFields.Add(CsvEscaping.A(keywordsJoined, ',') ?? "");

                    var contributorsJoined = string.Join(", ", sim.GetContributors() ?? Enumerable.Empty<string>());
                    rowFields.Add(CsvEscaping.A(contributorsJoined, ',') ?? "") ;

                    rowFields.Add((sim.GetDescription() != null ? CsvEscaping.A(sim.GetDescription(), ',') : null) ?? "");
                    
                    rowFields.Add((sim.GetProjectName() != null ? CsvEscaping.A(sim.GetProjectName(), ',') : null) ?? "");

                    rowFields.Add(CsvEscaping.A(sim.GetVersion().ToString(), ',') ?? "");
                    
                    var line = string.Join(",", rowFields);
                    writer.WriteLine(line);
                }
            }           
        }

        /// <summary>
        /// Lazy iterator: each file's stream and container stay open while the caller consumes that
        /// file's entries, and every call reopens all listed files.
        /// </summary>
        private IEnumerable<AddInDataSource.SimBitEntry> EnumerateSimBits()
        {
            // With no host window or no file list, the sequence is simply empty.
            if (controller.GetHostWindow() != null && controller.GetHostWindow().AvailableSimBits != null)
            {
                foreach (string fileName in controller.GetHostWindow().AvailableSimBits)
                {
                    IContainerFactory factory = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(fileName);
                    // Files whose names match no package factory, or whose read stream is null,
                    // are skipped without error.
                    if (factory != null)
                    {
                        using (Stream stream = controller.GetHostWindow().CreateReadStream(fileName))
                        {
                            if (stream != null)
                            {
                                using (IContainerStore container = factory.OpenContainerForQuery(stream))
                                {
                                    using (AddInDataSource.ProjectFileInfo source = AddInDataSource.ReadProjectFileInfo(container, fileName))
                                    {
                                        // The project name read from the file is the key passed to
                                        // ReadSimBitEntries.
                                        string key = source.GetName();
                                        List<AddInDataSource.SimBitInfo> list = AddInDataSource.ReadSimBitInfos(container);
                                        foreach (AddInDataSource.SimBitEntry entry in AddInDataSource.ReadSimBitEntries(container, key, fileName, true))
                                        {
                                            // An entry is yielded only if an info with the same
                                            // key and the same version exists and the entry has a
                                            // name; version 1 of a key does not match an info for
                                            // version 2.
                                            if (list.FindIndex(info => info.GetKey() == entry.GetKey() && info.GetVersion() == entry.GetVersion()) != -1 && entry.GetName() != null)
                                            {
                                                yield return entry;
                                            }
                                        }
                                        // The info objects are disposed only after every entry of
                                        // this file has been enumerated.
                                        list.ForEach((AddInDataSource.SimBitInfo item) => item.Dispose());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            yield break;
        }

        private string ReadPageTemplate()
        {
            using (TextReader textReader = new StreamReader(GetType().Assembly.GetManifestResourceStream("Dorvetec.Subdermal.Resources.SimBitsPage.htm")))
            {
                return textReader.ReadToEnd();
            }
        }

        /// <summary>
        /// reportFileName receives only the file-name part of each entry's path as the sequence is
        /// consumed.
        /// </summary>
        private string BuildPageBody(Action<string> reportFileName)
        {
            ExportSimBitsCsv();
            StringBuilder stringBuilder = new StringBuilder();
            // Entries without keywords are dropped, and the remaining entries are grouped by
            // project name so their display names can be fixed before layout.
            IOrderedEnumerable<IGrouping<string, CatalogRow<string, string, string, IEnumerable<string>, string>>> source = SequenceHelper.A(this.EnumerateSimBits(), t => reportFileName(Path.GetFileName(t.GetFileName())))
                .Where(t => t.GetKeywords() != null && t.GetKeywords().Count() > 0)
                .GroupBy(t => t.GetProjectName())
                .SelectMany(group => group.Select(t =>
                {
                    // Example: project "Pipe_Lab" holding entries "Valve_A" and "Pipe_Lab" gives
                    // "ValveA (from project PipeLab)" for the first and "PipeLab" for the second;
                    // a lone entry always shows its project name. Underscores are removed before
                    // CsvEscaping.A is applied.
                    if (group.Count() > 1 && t.GetName() != t.GetProjectName())
                    {
                        t.SetName(string.Format("{0} (from project {1})", CsvEscaping.A(t.GetName().Replace("_", string.Empty)), CsvEscaping.A(t.GetProjectName().Replace("_", string.Empty))));
                    }
                    else
                    {
                        t.SetName(CsvEscaping.A(t.GetProjectName().Replace("_", string.Empty)));
                    }
                    return t;
                }))
                .SelectMany(t => t.GetKeywords().Select(category => new CatalogRow<string, string, string, IEnumerable<string>, string>(t.GetName(), t.GetFileName(), t.GetDescription(), t.GetContributors(), category)))
                .OrderBy(t => t.Name)
                .GroupBy(t => t.Category)
                .OrderBy(t => t.Key);
            // Set once any category is written; an empty result gets the fallback heading instead.
            bool flag = false;
            foreach (IGrouping<string, CatalogRow<string, string, string, IEnumerable<string>, string>> item in source)
            {
                stringBuilder.Append(string.Format("<div class=\"category\" id=\"category_{0}\">", CsvEscaping.a(item.Key)));
                stringBuilder.Append("<p class=\"categoryname\">");
                // Category names, model names, keywords and descriptions go through
                // SecurityElement.Escape so that characters such as < and & in them cannot break
                // the markup.
                stringBuilder.Append(SecurityElement.Escape(item.Key));
                stringBuilder.Append("</p>");
                foreach (CatalogRow<string, string, string, IEnumerable<string>, string> current in item)
                {
                    StringBuilder stringBuilder2 = stringBuilder;
                    string format = "<div class=\"model\" data-keywords=\"{0}\">";
                    IEnumerable<string> keywords = current.Keywords;
                    stringBuilder2.AppendFormat(format, (keywords != null) ? string.Join(",", keywords.Select(t => SecurityElement.Escape(t)).ToList()) : string.Empty);
                    // FileName must be an absolute path or URI; otherwise the Uri constructor
                    // throws and the build fails.
                    stringBuilder.AppendFormat("<p class=\"modelname\"><a href=\"{0}\">", new Uri(current.FileName, UriKind.Absolute).ToString());
                    stringBuilder.Append(SecurityElement.Escape(current.Name));
                    stringBuilder.Append("</a></p>");
                    if (current.Description != null)
                    {
                        stringBuilder.Append("<p class=\"modeldescription\">");
                        stringBuilder.Append(SecurityElement.Escape(current.Description));
                        stringBuilder.Append("</p>");
                    }
                    stringBuilder.Append("</div>");
                }
                stringBuilder.Append("</div>");
                flag = true;
            }
            if (!flag)
            {
                stringBuilder.Append("<h1>Failed to find any SimBits</h1>");
            }
            return stringBuilder.ToString();
        }

        private byte[] BuildPageBytes(Action<string> reportFileName)
        {
            // The template must contain the literal token [PUTBODYHERE]; without it the body is
            // silently lost.
            string s = ReadPageTemplate().Replace("[PUTBODYHERE]", BuildPageBody(reportFileName));
            // Encoding.Default depends on the runtime and the machine's settings, so the bytes are
            // not guaranteed to be UTF-8.
            return Encoding.Default.GetBytes(s);
        }

        /// <summary>
        /// Outcomes: modifier flag ciP held and the project can close loads it here and returns
        /// false; held but unable to close returns true without loading; no flag opens a new
        /// instance and returns true; an unparsable URL returns false.
        /// </summary>
        public async Task<bool> OpenInProjectAsync(string url)
        {
            bool result;
            try
            {
                Uri uri = new Uri(url);
                string localPath = uri.LocalPath;
                // Comparing with true makes any null along the chain count as the modifier not
                // being held.
                if (controller?.GetHostWindow()?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.ciP) == true)
                {
                    if (!controller.CanCloseProject())
                    {
                        result = true;
                        return result;
                    }
                    await controller.LoadProjectAsync(localPath, true);
                    result = false;
                }
                else
                {
                    controller.GetHostWindow().OpenProjectInNewInstance(localPath, true);
                    result = true;
                }
            }
            catch (UriFormatException)
            {
                result = false;
            }
            return result;
        }

        public string PageTitle()
        {
            return LocalizedStrings.LoadingSimBitsProgressText();
        }

        /// <summary>
        /// The scheduler is captured on the calling thread so reportFileName callbacks run on that
        /// thread's synchronization context, such as the UI thread, instead of on the build thread.
        /// </summary>
        public Task<Stream> GetPageStreamAsync(Action<string> reportFileName)
        {
            TaskScheduler scheduler = TaskScheduler.Default;
            if (SynchronizationContext.Current != null)
            {
                scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            }
            return Task.Factory.StartNew<byte[]>(delegate
            {
                // The cache check runs inside the task, so a call made before the first build has
                // finished still starts a second build.
                if (pageBytes != null)
                {
                    return pageBytes;
                }
                return BuildPageBytes(delegate (string t)
                {
                    // Each report is posted as a separate task that is not awaited, so page
                    // building never waits for the callback.
                    Task.Factory.StartNew(delegate
                    {
                        reportFileName(t);
                    }, CancellationToken.None, TaskCreationOptions.None, scheduler);
                });
            }).ContinueWith(delegate (Task<byte[]> task)
            {
                // task.Result rethrows a build failure wrapped in an AggregateException, which
                // faults the returned task; on success each caller gets its own MemoryStream over
                // the shared cached array.
                pageBytes = task.Result;
                return new MemoryStream(pageBytes) as Stream;
            });
        }

        public IEnumerable<object> SelectedObjects => null;

        public PropertyGridContext SelectionContext => null;

        public string Description => null;

        public bool OwnsObject(object item) => false;

        public bool SelectObject(object item, string name)
        {
            return false;
        }
    }
}
