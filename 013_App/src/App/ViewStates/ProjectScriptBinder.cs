/*
 * Connects a view to the project's data-source search: it reads and writes the search text,
 * returns the result list and a count label, and activates the view for a chosen result. Every
 * accessor fetches the data source afresh through the controller, so when the controller, data
 * source or search is null, the getters return null and the path setter does nothing. SetProject
 * stores the listener and notifies it at once.
 */
using System;
using System.ComponentModel;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using AddInDataSource = AddInRegistry.AddInDataSource;
using Editing;
using Parsing;
using App.Support2;

namespace App.ViewStates
{
    internal class ProjectScriptBinder
    {
        private readonly ProjectController document;
        private IProjectListener projectListener;

        public ProjectScriptBinder(ProjectController document)
        {
            this.document = document;
        }

        private AddInDataSource GetDataSource()
        {
            return document?.GetProjectContext().GetDataSource();
        }

        public void SetProject(IProjectListener value)
        {
            this.projectListener = value;
            this.projectListener.ProjectChanged();
        }

        public string GetProjectPath()
        {
            return GetDataSource()?.GetSearch()?.GetText();
        }

        public void SetProjectPath(string value)
        {
            if (GetDataSource()?.GetSearch() != null)
            {
                GetDataSource().GetSearch().SetText(value);
            }
        }

        public BindingList<ISearchItem> GetItems()
        {
            if (GetDataSource()?.GetSearch() == null)
            {
                return null;
            }

            return GetDataSource().GetSearch().GetResults();
        }

        public string GetCountLabel()
        {
            if (GetDataSource()?.GetSearch() != null)
            {
                // An empty or null search text gives no label even when results exist; otherwise
                // the result count is placed into the localized title format.
                return string.IsNullOrEmpty(GetDataSource().GetSearch().GetText())  ? null : string.Format(LocalizedStrings.SearchWindowTitle, GetItems().Count);
            }
            else
            {
                return null;
            }
        }

		public void SelectEntry(ISearchItem item)
		{
			document.ActivateViewByName(item.ProjectItem, item.GetSearchableObject(), item.GetKeyName());
		}
	}

}
