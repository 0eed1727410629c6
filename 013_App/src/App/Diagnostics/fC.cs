using System;

namespace App.Diagnostics
{
	/// <summary>
	/// Keeps an experiment's statistics summarization running while a run holds it (A): the first
	/// holder starts the summarizer, the last release ends it.
	/// </summary>
	internal sealed class fC
	{
		private readonly StatisticsSummarizer summarizer;
		private readonly object sync = new object();
		private int holders;

		public fC(StatisticsSummarizer summarizer)
		{
			this.summarizer = summarizer;
		}

		/// <summary>Holds summarization on until the returned scope is disposed.</summary>
		public IDisposable A()
		{
			lock (this.sync)
			{
				if (this.holders++ == 0)
					this.summarizer.StartSummarization();
			}
			return new Hold(this);
		}

		private void Release()
		{
			lock (this.sync)
			{
				if (--this.holders == 0)
					this.summarizer.EndSummarization();
			}
		}

		private sealed class Hold : IDisposable
		{
			private fC owner;

			public Hold(fC owner)
			{
				this.owner = owner;
			}

			public void Dispose()
			{
				fC released = this.owner;
				this.owner = null;
				released?.Release();
			}
		}
	}
}
