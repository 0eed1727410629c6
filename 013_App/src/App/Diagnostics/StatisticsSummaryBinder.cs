using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dorvetec.Containers;

namespace App.Diagnostics
{
	/// <summary>
	/// Keeps an experiment's statistics summarization running while a run holds it (A): the first
	/// holder starts the summarizer, the last release ends it.
	/// </summary>
	internal sealed class StatisticsSummaryBinder
	{
		private readonly StatisticsSummarizer summarizer;
		private readonly object sync = new object();
		private int holders;

		public StatisticsSummaryBinder(StatisticsSummarizer summarizer)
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

		/// <summary>Asks for a cycle of summarization and waits for it; whether it happened within the timeout.</summary>
		public bool A(TimeSpan timeout)
		{
			return this.summarizer.WaitForSignal((int)timeout.TotalMilliseconds);
		}

		private BindingList<StatisticsReturnValueSummary> summaryList;

		/// <summary>
		/// The experiment's statistics summaries as a list grids bind to: every summary the
		/// summarizer holds, then each new one as a cycle of summarization reports it.
		/// </summary>
		public BindingList<StatisticsReturnValueSummary> a()
		{
			lock (this.sync)
			{
				if (this.summaryList == null)
				{
					this.summaryList = new BindingList<StatisticsReturnValueSummary>();
					this.summarizer.ForEachResultSummary(this.summaryList.Add);
					this.summarizer.AddBatchHandler(this.OnBatchSummarized);
				}
				return this.summaryList;
			}
		}

		/// <summary>A cycle's new summaries (none when it made none) join the list.</summary>
		private void OnBatchSummarized(List<StatisticsReturnValueSummary> summaries)
		{
			if (summaries == null)
				return;
			lock (this.sync)
			{
				foreach (StatisticsReturnValueSummary summary in summaries)
				{
					if (!this.summaryList.Contains(summary))
						this.summaryList.Add(summary);
				}
			}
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
			private StatisticsSummaryBinder owner;

			public Hold(StatisticsSummaryBinder owner)
			{
				this.owner = owner;
			}

			public void Dispose()
			{
				StatisticsSummaryBinder released = this.owner;
				this.owner = null;
				released?.Release();
			}
		}
	}
}
