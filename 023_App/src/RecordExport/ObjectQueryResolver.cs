/*
 * Resolves a slash-separated object path whose segments alternate between query type names and
 * object ids. ResolveAsync walks the segments two at a time. Each query segment must match one of
 * the selections offered by the last QueryNode. Each id segment is found by running that query
 * through the caller's executor and comparing every item's key property. Each successful lookup
 * adds a QueryNode whose selections come from the found object. The new nodes replace the old ones
 * after those are disposed. ResultValue wraps the last query or object reached, and ErrorMessage
 * records the first failure.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using App.Tables.Columns;
using BrideLin;

namespace RecordExport
{
	internal class ObjectQueryResolver : IDisposable
	{
		public string? ErrorMessage { get; private set; }

		public object? ResultValue { get; private set; }

		/// <summary>
		/// Replaced only through SetNodes; DisposeNodes disposes the current nodes before they are
		/// dropped.
		/// </summary>
		private QueryNodeBase[] nodes = Array.Empty<QueryNode>();

		private readonly NodeCollection pathTree = new NodeCollection();

		public const string OverallLabel = "[Overall]";

		private void DisposeNodes()
		{
			foreach (QueryNodeBase node in this.GetNodes())
			{
				(node as IDisposable)?.Dispose();
			}
			// Resetting to an empty array means a second Dispose finds nothing left to dispose.
			this.SetNodes(Array.Empty<QueryNodeBase>());
		}

		private static string GetDefaultRoleName(PermissionEnum permission)
		{
			// Roles are tried in a fixed order and the first role holding the permission wins. A
			// permission held by Modeler and Viewer but not Administrator yields Modeler's name.
			// If no role holds it, the result is an empty string.
			return ObjectQueryResolver.GetRoleName(DefaultRoles.Administrator, permission) ?? ObjectQueryResolver.GetRoleName(DefaultRoles.Modeler, permission) ?? ObjectQueryResolver.GetRoleName(DefaultRoles.Experimenter, permission) ?? ObjectQueryResolver.GetRoleName(DefaultRoles.Scheduler, permission) ?? ObjectQueryResolver.GetRoleName(DefaultRoles.Viewer, permission) ?? string.Empty;
		}

		private static string? GetRoleName(DefaultRoleInfo defaultRole, PermissionEnum permission)
		{
			if (!Enumerable.Contains<PermissionEnum>(defaultRole.Permissions, permission))
			{
				return null;
			}
			return defaultRole.Name;
		}

		private static string GetCategory(IQuery query, string parentPath)
		{
			// Queries at the top level (empty path or "/") are grouped only by role. Deeper
			// queries go to "Logs" when the type name contains "Log", checked before "Table", and
			// otherwise to the role name.
			if (string.IsNullOrEmpty(parentPath) || parentPath == "/")
			{
				return ObjectQueryResolver.GetDefaultRoleName(query.RequiredPermission);
			}
			if (query.GetType().Name.Contains("Log"))
			{
				return "Logs";
			}
			if (query.GetType().Name.Contains("Table"))
			{
				return "Tables";
			}
			return ObjectQueryResolver.GetDefaultRoleName(query.RequiredPermission);
		}

		private static string GetDisplayName(IQuery query)
		{
			// Each prefix is stripped from the result of the one before it, with the longer
			// prefixes ahead of plain "Get". For example, "GetExperimentRunScenarioItems" becomes
			// "Items" before camel-case splitting.
			return App.OwnerGantt.StringExtensions.SplitCamelCase(ObjectQueryResolver.StripPrefix(ObjectQueryResolver.StripPrefix(ObjectQueryResolver.StripPrefix(ObjectQueryResolver.StripPrefix(ObjectQueryResolver.StripPrefix(ObjectQueryResolver.StripPrefix(query.GetType().Name, "GetModel"), "GetExperimentRunScenario"), "GetExperimentRun"), "GetPublishedPlanResults"), "GetScenarioPlanResults"), "Get"));
		}

		private static string StripPrefix(string str, string prefix)
		{
			// The prefix is removed only if at least two characters would remain. So "GetX"
			// (length 4, needing 5) keeps its full name.
			if (str.StartsWith(prefix) && str.Length >= prefix.Length + 2)
			{
				return str.Substring(prefix.Length);
			}
			return str;
		}

		private QuerySelection[] CreateSelections(IEnumerable<IQuery> queries, string parentPath)
		{
			// Index 0 is always the "[Overall]" entry. It has no query and takes parentPath as its
			// own path, and new nodes select it by default.
			List<QueryNodeItem> list = new List<QueryNodeItem>
			{
				new QueryNodeItem("[Overall]", null, string.Empty, parentPath, null)
			};
			// Each query's path is parentPath + "/" + its type name. ResolveAsync matches these
			// paths case-insensitively against the prefix of the requested path.
			list.AddRange(Enumerable.Select<IQuery, QueryNodeItem>(queries, (IQuery query) => new QueryNodeItem(query.GetType().Name, ObjectQueryResolver.GetDisplayName(query), ObjectQueryResolver.GetCategory(query, parentPath), parentPath + "/" + query.GetType().Name, query)));
			return list.ToArray();
		}

		internal static string EscapePath(string path)
		{
			// Backslashes become "__" and slashes become "$$", so an id such as "a/b" becomes
			// "a$$b" and stays a single path segment.
			return path.Replace("\\", "__").Replace("$$", "$$").Replace("/", "$$");
		}

		private static string UnescapePath(string str)
		{
			// Reverses the escaping: "__" becomes a backslash and "$$" becomes "/".
			return str.Replace("__", "\\").Replace("$$", "/");
		}

		private static async Task<ValueTuple<object?, PagedResult<object>?>> FindObjectAsync(IQuery query, string batchId, Func<IQuery, Task<PagedResult<object>?>> queryExecutor)
		{
			IQuery query2 = query;
			string batchId2 = batchId;
			int num;
			// Non-numeric ids give a null batchNum, so they never match an int key.
			int? batchNum = (int.TryParse(batchId2, NumberStyles.Any, CultureInfo.InvariantCulture, out num) ? new int?(num) : null);

			PagedResult<object>? objExecuted = await queryExecutor(query2);
			KeyPropertyFinder keyFinder = KeyPropertyFinder.FindKeyPropertyOfQuery(query2.GetType());

			// Picks the first item whose key property value matches the id. Items with a null key
			// value, or where no key property is found, are skipped. The result is null if the
			// executor returned no page.
			object? obj = ((objExecuted != null) ? Enumerable.FirstOrDefault<object>(objExecuted.GetItems(), (object o) =>
			{
				object? value = keyFinder.GetKeyProperty()?.GetValue(o);
				if (value != null)
				{
					if (keyFinder.GetKeyProperty()?.PropertyType == typeof(int))
					{
						return (int)value == batchNum;
					}
					// Non-int keys are compared as strings against the id as given and unescaped, so
					// "a$$b" matches the key "a/b".
					string? key = value.ToString();
					return key == batchId2 || key == ObjectQueryResolver.UnescapePath(batchId2);
				}
				return false;
			}) : null);
			// The page is returned alongside the item so the caller can either attach it to a node
			// or dispose it.
			return new ValueTuple<object?, PagedResult<object>?>(obj, objExecuted);
		}

		public void Dispose()
		{
			this.DisposeNodes();
		}

		public async Task ResolveAsync(string objectPath, Func<IQuery, Task<PagedResult<object>?>> queryExecutor)
		{
			// For "/GetFoo/12/GetBar" the segments are ["GetFoo", "12", "GetBar"]. At i=0, GetFoo
			// is selected and id 12 is looked up. At i=2, GetBar is selected, and with no id after
			// it the query itself becomes the result.
			string path = objectPath.TrimStart(new char[] { '/' });
			string[] objectQueryStr = path.Split(new char[] { '/' });
			string currentPath = string.Empty;
			object? priorObject = null;
			// The root node's selections come from A(null) with an empty parent path.
			QuerySelection[] possibleSelections = this.CreateSelections(this.GetPathTree().A(null), currentPath);
			List<QueryNode> list2 = new List<QueryNode>();
			List<QueryNode> list2Ref = list2;
			QueryNode z = new QueryNode();
			z.SetPossibleSelections(possibleSelections);
			z.Selection = possibleSelections[0];
			list2Ref.Add(z);
			List<QueryNode> results = list2;
			for (int i = 0; i < objectQueryStr.Length; i += 2)
			{
				// The first i+1 segments with a leading slash, compared against the candidate
				// paths that CreateSelections built for the last node.
				string selectionPath = "/" + string.Join("/", Enumerable.Take<string>(objectQueryStr, i + 1));
				QuerySelection[] candidates = Enumerable.Last<QueryNode>(results).PossibleSelections;
				QuerySelection? selected = candidates?.FirstOrDefault((QuerySelection ps) => Helpers.StringExtensions.EqualsIgnoreCase(ps.Path, selectionPath));
				IQuery? selectedQuery = ((selected != null) ? (selected as QueryNodeItem)?.ahk : null);

				// "[Overall]" carries no query, so a path that matches it is reported as
				// unavailable, the same as no match at all.
				if (selected == null || selectedQuery == null)
				{
					this.ErrorMessage = "Query '" + objectQueryStr[i] + "' is not an available query for this object";
					break;
				}
				else
				{
					Enumerable.Last<QueryNode>(results).Selection = selected;
					currentPath = currentPath + "/" + selected.Name;
					// This stays the query if no id segment follows, so ResultValue then becomes a
					// QueryResultWrapper.
					priorObject = selectedQuery;
					if (i + 1 < objectQueryStr.Length)
					{
						string batchId = objectQueryStr[i + 1];
						ValueTuple<object?, PagedResult<object>?> valueTuple = await ObjectQueryResolver.FindObjectAsync(selectedQuery, batchId, queryExecutor);
						object? item = valueTuple.Item1;
						PagedResult<object>? item2 = valueTuple.Item2;
						object? obj = item;
						if (obj == null)
						{
							this.ErrorMessage = "Failed to find object with id '" + batchId + "'";
							// A page that no node will own is disposed here; otherwise the new
							// node takes it over.
							if (item2 != null)
							{
								item2.Dispose();
							}
							break;
						}
						else
						{
							currentPath = currentPath + "/" + ObjectQueryResolver.EscapePath(batchId);
							priorObject = obj;
							QuerySelection[] possibleSelections2 = this.CreateSelections(this.GetPathTree().A(obj), currentPath);
							List<QueryNode> results2 = results;
							QueryNode node = new QueryNode();
							node.SetPossibleSelections(possibleSelections2);
							// The new node starts on its "[Overall]" entry and owns the page that
							// produced the found object.
							node.Selection = possibleSelections2[0];
							node.Result = item2;
							results2.Add(node);
						}
					}
				}
			}
			// Runs on success and after a break alike. Earlier nodes are disposed, and the nodes
			// built up to the failing step are kept.
			this.DisposeNodes();
			this.SetNodes(results.ToArray());
			// ResultValue is set even when ErrorMessage was set, and then reflects the last step
			// that succeeded.
			IQuery? query = priorObject as IQuery;
			if (query != null)
			{
				this.ResultValue = new QueryResultWrapper(query, currentPath);
			}
			else
			{
				this.ResultValue = new ObjectResultWrapper(this, priorObject);
			}
		}

		public QueryNodeBase[] GetNodes()
		{
			return this.nodes;
		}

		private void SetNodes(QueryNodeBase[] bns)
		{
			this.nodes = bns;
		}

		internal NodeCollection GetPathTree()
		{
			return this.pathTree;
		}
	}
}
