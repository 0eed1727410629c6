using System;

using GalteZa.Extensions;

namespace App.Diagnostics
{
	/// <summary>
	/// An experiment's reference to its experimentation add-in: the add-in's id and name, and the
	/// add-in itself once it has been created.
	/// </summary>
	internal class NamedIdentifier
	{
		private readonly Guid m_id;
		private string m_name;
		private IExperimentationAddIn m_addIn;

		public NamedIdentifier(Guid id, string name)
		{
			m_id = id;
			m_name = name;
		}

		public Guid GetId()
		{
			return m_id;
		}

		public string GetName()
		{
			return m_name;
		}

		public Guid a()
		{
			return m_id;
		}

		public string A()
		{
			return m_name;
		}

		public void SetName(string name)
		{
			m_name = name;
		}

		public IExperimentationAddIn GetAddIn()
		{
			return m_addIn;
		}

		public void SetAddIn(IExperimentationAddIn addIn)
		{
			m_addIn = addIn;
		}
	}
}
