/*
 * Rebuilds vertex tables holding routed links between rows of a parent table.
 * ForEachObjectReference passes the tables and columns of each foreign key whose parent column is
 * an object reference to a callback. HasCrossingLinks only tests whether such a link is set up.
 * BuildDensifiedLinks clears the vertex table, routes between each main-table row's start and end
 * nodes, thins the route and writes one vertex row per kept point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using App.Tables;
using App.Properties;
using App.Model;
using App.Containers;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using GalteZa.Extensions;
using AldaLix;
using App.Edits;
using Commands;
using App.Facility;
using App.Support2;
using GeoRouteCache = App.Support2.GeoRouteCache;

namespace Editing
{
	internal static class TableLinkHelpers
	{
		/// <summary>
		/// A null table yields no callbacks; foreign keys lacking a parent table or parent column,
		/// or whose parent column is not an object reference, are skipped.
		/// </summary>
		private static void ForEachObjectReference(Table2 table, Action<Table2, Table2, PropertyDefinition, PropertyDefinition, NumericPropertyDefinition, NumericPropertyDefinition, NumericPropertyDefinition> doit)
		{
			if (table == null)
			{
				return;
			}
			using (List<PropertyDefinition>.Enumerator enumerator = table.GetScopeContext().GetPropertyColumns().a())
			{
				while (enumerator.MoveNext())
				{
					ForeignKeyProperty foreignKey = enumerator.Current as ForeignKeyProperty;
					if (foreignKey != null && foreignKey.ParentTable != null && foreignKey.ParentColumn != null)
					{
						ObjectReferenceProperty objectReference = foreignKey.ParentColumn as ObjectReferenceProperty;
						if (objectReference != null)
						{
							(NumericPropertyDefinition latitude, NumericPropertyDefinition longitude, NumericPropertyDefinition altitude) = objectReference.b(table);
							(PropertyDefinition startColumn, PropertyDefinition endColumn) = objectReference.C(foreignKey.ParentTable);
							doit(table, foreignKey.ParentTable, startColumn, endColumn, latitude, longitude, altitude);
						}
					}
				}
			}
		}

		public static bool HasCrossingLinks(Table2 table)
		{
			// All references are visited even after a match; the result is true if any has both
			// start and end columns plus at least one coordinate column.
			bool found = false;
			ForEachObjectReference(table, delegate (Table2 vertexTable, Table2 mainTable, PropertyDefinition startColumn, PropertyDefinition endColumn, NumericPropertyDefinition lat, NumericPropertyDefinition lon, NumericPropertyDefinition alt)
			{
				if (startColumn == null || endColumn == null)
				{
					return;
				}
				if (lat != null || lon != null || alt != null)
				{
					found = true;
				}
			});
			return found;
		}

		public static void BuildDensifiedLinks(Table2 table, ExperimentRunner runner, ProjectController controller, GeoRouteCache routeCache, bool adaptiveSpacing)
		{
			ForEachObjectReference(table, delegate (Table2 vertexTable, Table2 mainTable, PropertyDefinition startColumn, PropertyDefinition endColumn, NumericPropertyDefinition lat, NumericPropertyDefinition lon, NumericPropertyDefinition alt)
			{
				// Start and end columns must have HXb equal to the main table, at least one
				// coordinate column must exist, and each present coordinate column must have HXb
				// equal to the vertex table.
				if (startColumn != null && endColumn != null && startColumn.HXb == mainTable && endColumn.HXb == mainTable && (lat != null || lon != null || alt != null) && (lat?.HXb ?? vertexTable) == vertexTable && (lon?.HXb ?? vertexTable) == vertexTable && (alt?.HXb ?? vertexTable) == vertexTable)
				{
					// The first main-table column accepted by J becomes the link key copied into
					// vertex rows; without one nothing changes.
					PropertyDefinition keyColumn = null;
					using (List<PropertyDefinition>.Enumerator enumerator = mainTable.GetScopeContext().GetPropertyColumns().a())
					{
						while (enumerator.MoveNext())
						{
							PropertyDefinition candidate = enumerator.Current;
							if (mainTable.GetScopeContext().J(candidate))
							{
								keyColumn = candidate;
								break;
							}
						}
					}
					if (keyColumn == null)
					{
						return;
					}
					// The vertex table's first foreign key to the main table receives that key; if
					// none exists or the cache lacks geo tools, the table is left untouched.
					ForeignKeyProperty parentKey = null;
					using (List<PropertyDefinition>.Enumerator enumerator = vertexTable.GetScopeContext().GetPropertyColumns().a())
					{
						while (enumerator.MoveNext())
						{
							ForeignKeyProperty candidateKey = enumerator.Current as ForeignKeyProperty;
							if (candidateKey != null && candidateKey.ParentTable == mainTable)
							{
								parentKey = candidateKey;
								break;
							}
						}
					}
					if (parentKey == null || !routeCache.HasGeoTools)
					{
						return;
					}
					string errors = string.Empty;
					bool recordUndo = true;
					if (!runner.GetFacilityModel().IsTableImportUndoEnabled())
					{
						recordUndo = false;
					}
					// Existing rows are copied before ClearRows so the undo command can restore
					// them; with import undo disabled, no copy or command is made.
					List<TableRow> previousRows = (recordUndo ? new List<TableRow>(vertexTable.GetNameStore().d()) : null);
					vertexTable.ClearRows();
					foreach (TableRow row in mainTable.GetNameStore().d())
					{
						PropertyInstance startValue = row[startColumn.dup];
						PropertyInstance endValue = row[endColumn.dup];
						PropertyInstance keyValue = row[keyColumn.dup];
						FacilityNode startNode = ResolveLocation(startValue);
						FacilityNode endNode = ResolveLocation(endValue);
						// Rows whose start or end value resolves to no facility node add no
						// vertices and no message.
						if (startNode != null && endNode != null)
						{
							GeographicPoint startPoint = runner.GetSettings().GetCoordinateSystem().A(new Vector3(startNode.Location.X, startNode.Location.Y, startNode.Location.Z));
							GeographicPoint endPoint = runner.GetSettings().GetCoordinateSystem().A(new Vector3(endNode.Location.X, endNode.Location.Y, endNode.Location.Z));
							PointSet route = routeCache.Route(startPoint, endPoint, out var routeError);
							// Route errors are gathered with both node names and shown once after
							// every row is processed.
							if (!string.IsNullOrWhiteSpace(routeError))
							{
								string message = string.Format(LocalizedStrings.Error_CouldNotCreateLinkRoute(), startNode.InstanceName, endNode.InstanceName);
								if (!string.IsNullOrWhiteSpace(routeError))
								{
									message = message + Environment.NewLine + routeError;
								}
								errors = errors + message + Environment.NewLine;
							}
							// Zero unless adaptive spacing is on; then it is the larger coordinate
							// span over 500, e.g. latitudes 10 to 12 and longitudes 5 to 6 give
							// max(2, 1) / 500 = 0.004.
							double tolerance = 0.0;
							if (adaptiveSpacing)
							{
								double latitudeSpan = Math.Abs(endPoint.Latitude - startPoint.Latitude);
								double longitudeSpan = Math.Abs(endPoint.Longitude - startPoint.Longitude);
								double maxSpan = Math.Max(latitudeSpan, longitudeSpan);
								tolerance = maxSpan / 500.0;
							}
							if (route.Points != null)
							{
								foreach (GeographicPoint point in route.Points.Densify(tolerance))
								{
									// Points return to world coordinates; x, y and z are stored as
									// invariant-culture strings, so the decimal separator ignores
									// the user's locale.
									Vector3 vector = runner.GetSettings().GetCoordinateSystem().GeographicToWorld(point);
									TableRow newRow = vertexTable.GetNameStore().d().AddNew();
									newRow[parentKey.dup].HXJ = keyValue.HXJ;
									if (lat != null)
									{
										newRow[lat.dup].HXJ = vector.x.ToString(CultureInfo.InvariantCulture);
									}
									if (lon != null)
									{
										newRow[lon.dup].HXJ = vector.y.ToString(CultureInfo.InvariantCulture);
									}
									if (alt != null)
									{
										newRow[alt.dup].HXJ = vector.z.ToString(CultureInfo.InvariantCulture);
									}
								}
							}
						}
					}
					if (recordUndo)
					{
						controller.GetProjectContext().HUX.Record(new GroupMembershipCommand(controller, vertexTable, previousRows ?? new List<TableRow>(), true), null, null);
					}
					if (!string.IsNullOrWhiteSpace(errors))
					{
						// With no host window the gathered errors are not shown.
						controller.GetHostWindow()?.NotifyError(errors, false);
					}
				}
			});
		}

		/// <summary>
		/// Node-name values are cast directly to FacilityNode, node properties go through bK,
		/// object names give null unless they target a FacilityNode, and any other value or null
		/// gives null.
		/// </summary>
		internal static FacilityNode ResolveLocation(PropertyInstance value)
		{
			if (value is NodeNameProperty nodeName)
			{
				return (FacilityNode)nodeName.HzA;
			}
			if (value is NodeProperty nodeProperty)
			{
				return nodeProperty.bK();
			}
			if (!(value is ObjectNameProperty objectName))
			{
				return null;
			}
			return objectName.HzA as FacilityNode;
		}
	}
}
