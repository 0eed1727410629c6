/*
 * Builds one HTML reference page for the expression language, covering builtin namespaces and
 * keywords, state types, element definitions and object definitions with their inheritance.
 * WriteGuide sets the order: header, contents list, four sections, footer. Every part goes
 * straight into the same StreamWriter, so the markup only closes properly when the calls finish in
 * that sequence. Each section writes a list of in-page links and then one panel per entry through
 * WritePanel, whose body callback mostly calls WriteTable. Cross-links depend on shared anchor
 * patterns such as name_statedef, name_elementdef and name_objdef. The runner supplies the
 * facility model and its registry, and the controller supplies services for state function
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.ResourceLocations;
using App.Support;
using AutoCompleteProviders;
using Commands;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace App.ResourceLogs
{
    /// <summary>
    /// Both collaborators are set once in the constructor. All output goes directly to the writer
    /// passed into each call, so no page content is buffered here.
    /// </summary>
    internal class ReferenceGuideWriter
    {
        private readonly ExperimentRunner _runner;
        private readonly ProjectController _controller;
        /// <summary>
        /// Serves two purposes: it is the first entry in the builtin namespace list, and it is the
        /// sentinel that makes WriteBuiltinFunctionNamespace render the object choices table
        /// instead of resolving a namespace object.
        /// </summary>
        private const string keywordBuiltinFuncNamespaceName = "Keywords";

        public ReferenceGuideWriter(ExperimentRunner runner, ProjectController controller)
        {
            _runner = runner;
            _controller = controller;
        }

        /// <summary>
        /// The contents anchors here must match the h2 ids written by the four section methods. The
        /// caller owns the writer; it is neither flushed nor closed here.
        /// </summary>
        public void WriteGuide(StreamWriter writer)
        {
            WriteHeader(writer);
            writer.WriteLine("<h1>Expression Reference Guide</h1>");
            writer.WriteLine("<ul>");
            writer.WriteLine("<li><a href=\"#builtins_header\">Builtin Functions and Keywords</a></li>");
            writer.WriteLine("<li><a href=\"#states_header\">States</a></li>");
            writer.WriteLine("<li><a href=\"#elements_header\">Elements</a></li>");
            writer.WriteLine("<li><a href=\"#objects_header\">Objects</a></li>");
            writer.WriteLine("</ul>");
            WriteBuiltinFunctions(writer);
            WriteStateDefinitions(writer);
            WriteElementDefinitions(writer);
            WriteObjectDefinitions(writer);
            WriteFooter(writer);
        }

        /// <summary>
        /// The intro is written raw inside the heading, and null skips it. bodyAction runs between
        /// the panel-body tags, so anything it writes to the captured writer lands inside this
        /// panel.
        /// </summary>
        private void WritePanel(StreamWriter writer, string id, string title, string intro, Action bodyAction)
        {
            writer.WriteLine("<div class=\"panel panel-default\" id=\"{0}\">", id);
            writer.WriteLine("<div class=\"panel-heading\">");
            writer.WriteLine("<h3 class=\"panel-title\">{0}</h3>", title);
            if (intro != null)
            {
                writer.WriteLine(intro);
            }

            writer.WriteLine("</div>");
            writer.WriteLine("<div class=\"panel-body\">");
            bodyAction();
            writer.WriteLine("</div>");
            writer.WriteLine("</div>");
        }

        private void WriteBuiltinFunctions(StreamWriter writer)
        {
            writer.WriteLine("<h2 id=\"builtins_header\">Builtin Functions and Keywords</h2>");
            // Removes any standard choice whose A() equals the name reported by the EnumProvider
            // instance, then keeps the A() of each remaining choice as a namespace name.
            var builtinFuncNamespaces = FacilityModel.GetStandardChoices().Where(n => n.A() != EnumProvider.GetInstance().GetName()).Select(n => n.A()).ToList();
            // Inserted at index 0 so the keyword panel is listed and rendered before every other
            // namespace.
            builtinFuncNamespaces.Insert(0, keywordBuiltinFuncNamespaceName);
            // Each link target must equal the panel id built in the loop below. For a namespace
            // named N, both come out as N_builtinFuncNamespace.
            writer.WriteLine("<ul>{0}</ul>", string.Join(string.Empty, builtinFuncNamespaces.Select(ns => string.Format("<li><a href=\"#{0}_builtinFuncNamespace\">{1}</a></li>", ns, ns))));
            foreach (var ns in builtinFuncNamespaces)
            {
                WritePanel(writer, string.Format("{0}_builtinFuncNamespace", ns), ns, null, () => { WriteBuiltinFunctionNamespace(writer, ns); });
            }
        }

        private void WriteBuiltinFunctionNamespace(StreamWriter writer, string builtinFuncNamespace)
        {
            if (builtinFuncNamespace == keywordBuiltinFuncNamespaceName)
            {
                // The keyword namespace is not resolved through the runner. Its rows come from
                // FacilityModel.GetObjectChoices, and a null C() becomes an empty description
                // cell.
                WriteTable(writer, builtinFuncNamespace, inherit: true, intro: null, baseRef: "builtinFuncNamespace", info: FacilityModel.GetObjectChoices(), title: "Available", rowAction: fi => string.Format("<tr><td>{0}</td><td>{1}</td></tr>", fi.A(), fi.C() ?? string.Empty), headings: new[] { "Name", "Description" });
                return;
            }

            // If the name does not resolve to an autocomplete object, the method returns and the
            // panel body stays empty.
            var builtinFuncNamespaceObj = _runner.GetFacilityModel().GetAutoCompleteObject(builtinFuncNamespace, default(AutoCompleteOptions), _runner.GetFacilityModel());
            if (builtinFuncNamespaceObj == null)
            {
                return;
            }

            // CreateReferenceItems flattens nested members recursively. The ToList here forces
            // that lazy SelectMany once, and the result is then sorted by name.
            var acNamespaceMembers = (from m in CreateReferenceItems(builtinFuncNamespaceObj).ToList() orderby m.Item1 select m).ToList();
            if (acNamespaceMembers.Any())
            {
                // The namespace whose name equals ModelObjectReference.GetName() is handled as
                // colors: each member name is looked up among System.Drawing's known colors.
                var isColorNamespace = builtinFuncNamespace == ModelObjectReference.GetName();
                if (isColorNamespace)
                {
                    // LINQ OrderBy is stable, so this second sort moves entries with a blank
                    // description to the end while keeping name order inside each group.
                    acNamespaceMembers = (from i in acNamespaceMembers orderby string.IsNullOrWhiteSpace(i.Item2) ? 1 : 0 select i).ToList();
                }

                WriteTable(writer, builtinFuncNamespace, inherit: true, intro: null, baseRef: "builtinFuncNamespace", info: acNamespaceMembers, title: "Members", rowAction: item =>
                {
                    if (isColorNamespace)
                    {
                        // Color.FromName returns a color with IsKnownColor false for names it does
                        // not recognise. Those rows fall through to the plain name and description
                        // row.
                        var color = Color.FromName(item.Item1);
                        if (color.IsKnownColor)
                        {
                            // ToArgb packs the color as 0xAARRGGBB. An opaque color has an FF
                            // alpha byte, which makes the int negative, and "x" then prints all
                            // eight hex digits. For Red, FFFF0000 becomes "ffff0000", and
                            // Substring(2) leaves "ff0000" for the CSS background.
                            return string.Format("<tr><td>{0}</td><td><div style=\"position:relative;\"><div style=\"width:32px;height:16px;display:inline-block;position:absolute;left:5px;top:5px;border:1px solid black;background-color:#{1};\"></div></div></td></tr>", item.Item1, color.ToArgb().ToString("x").Substring(2));
                        }
                    }

                    return string.Format("<tr><td>{0}</td><td>{1}</td></tr>", item.Item1, item.Item2 ?? string.Empty);
                }, headings: new[] { "Name", "Description" });
            }

            // Local recursive helper. It asks the source for its choices with Member0. A choice
            // adds its own row when c() is true, using Detail or else A() as the name and C() as
            // the description. When D() is true and A() resolves to an object, that object's
            // members are added through recursion.
            IEnumerable<Tuple<string, string>> CreateReferenceItems(IAutoCompleteSource resolutionObject)
            {
                var autoCompleteChoices = new List<AutoCompleteChoice>();
                resolutionObject.GetAutoCompleteChoices(autoCompleteChoices, AutoCompleteOptions.Member0, _runner.GetFacilityModel());
                // SelectMany is lazy, so nothing is fetched or recursed into until the caller
                // enumerates the result.
                return autoCompleteChoices.SelectMany(choice =>
                {
                    IEnumerable<Tuple<string, string>> items = Enumerable.Empty<Tuple<string, string>>();
                    if (choice.c())
                    {
                        items = items.Concat(Enumerable.Repeat(Tuple.Create(choice.Detail ?? choice.A(), choice.C()), 1));
                    }

                    if (choice.D())
                    {
                        var obj = resolutionObject.GetAutoCompleteObject(choice.A(), default(AutoCompleteOptions), _runner.GetFacilityModel());
                        if (obj != null)
                        {
                            items = items.Concat(CreateReferenceItems(obj));
                        }
                    }

                    return items;
                });
            }
        }

        private void WriteStateDefinitions(StreamWriter writer)
        {
            writer.WriteLine("<h2 id=\"states_header\">States</h2>");
            // The registry is snapshotted in its own order. Unlike elements, states are not sorted
            // by name.
            var stateDefinitions = StateVariable2.StateRegistry.ToList();
            // The anchor uses the raw XmlName while the visible text goes through CsvEscaping.A.
            // The panel id below uses the same raw form, so the links still match.
            writer.WriteLine("<ul>{0}</ul>", string.Join(string.Empty, stateDefinitions.Select(sd => string.Format("<li><a href=\"#{0}_statedef\">{1}</a></li>", sd.XmlName, CsvEscaping.A(sd.XmlName)))));
            foreach (var registration in stateDefinitions)
            {
                // A state instance is built through the registration's Creator only so its
                // parameters and functions can be read for the tables.
                WritePanel(writer, string.Format("{0}_statedef", registration.XmlName), CsvEscaping.A(registration.XmlName), null, () => { WriteStateDefinition(writer, registration.Creator("Fred"), registration.XmlName); });
            }
        }

        private void WriteStateDefinition(StreamWriter writer, StateVariable2 baseElement, string displayName)
        {
            // The Parameters table is skipped when the array is null or empty, so no heading
            // appears for it either.
            if (baseElement.Parameters != null && baseElement.Parameters.Length != 0)
            {
                WriteTable(writer, displayName, inherit: true, intro: null, baseRef: "statedef", info: baseElement.Parameters, title: "Parameters", rowAction: p => string.Format("<tr><td>{0}</td><td>{1}</td></tr>", p.Name, p.Title ?? string.Empty), headings: new[] { "Name", "Description" });
            }

            var intelliSenseKeywords = FunctionLookup.GetStateFunctionNames(baseElement, null, true, true, true, true, true, true, _controller.GetServices());
            if (intelliSenseKeywords.Count > 0)
            {
                WriteTable(writer, displayName, inherit: true, intro: null, baseRef: "statedef", info: intelliSenseKeywords, title: "Functions", rowAction: memberName =>
                {
                    // Each row runs its own info lookup. A name Foo with arguments a and b is
                    // shown as "Foo(a, b)", and a name without arguments is shown bare.
                    FunctionInfo autoCompleteInfo = FunctionLookup.GetStateFunctionInfo(baseElement, memberName, _controller.GetServices());
                    string description = autoCompleteInfo.Description;
                    string[] parameters = autoCompleteInfo.Arguments;
                    return string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", (parameters != null && parameters.Length != 0) ? string.Format("{0}({1})", memberName, string.Join(", ", parameters)) : memberName, description ?? string.Empty, GetTypeString(autoCompleteInfo));
                }, headings: new[] { "Name", "Description", "Return Type" });
            }
        }

        private void WriteElementDefinitions(StreamWriter writer)
        {
            // Sorted by Name, so the link list and the panels below appear in the same
            // alphabetical order.
            var elementDefinitions = ElementDefinitionBase.GetAllDefinitions(_controller.GetServices()).OrderBy(ed => ed.Name)
                .ToList();
            writer.WriteLine("<h2 id=\"elements_header\">Elements</h2>");
            writer.WriteLine("<ul>{0}</ul>", string.Join(string.Empty, elementDefinitions.Select(ed => string.Format("<li><a href=\"#{0}_elementdef\">{1}</a></li>", ed.Name, ed.Name))));
            foreach (var baseElement in elementDefinitions)
            {
                // No inheritor is passed here. As a result, the state and event checks always take
                // the branch that compares owned count with visible count.
                WritePanel(writer, string.Format("{0}_elementdef", baseElement.Name), baseElement.Name, null, () => { WriteElementDefinition(writer, baseElement, baseRef: "elementdef", intro: null, null); });
            }
        }

        /// <summary>
        /// Shared by the Elements section and the Objects section. intro names the base whose
        /// tables get an "Inherits all" link. inheritor is the base facility whose same-named
        /// states and events are removed from a root class's own lists.
        /// </summary>
        private void WriteElementDefinition(StreamWriter writer, ElementDefinitionBase baseElement, string baseRef, string intro, FacilityModel inheritor)
        {
            var baseFacility = baseElement as FacilityModel;
            var myStates = baseElement.GetStates().dYX.Where(s => !s.GetIsPrivate());
            if (myStates.Any())
            {
                // Only states owned by this element are listed. Inherited states are reached
                // through the intro link instead.
                var myOwnStates = myStates.Where(s => s.IsOwnedBy(baseElement));
                var shouldWriteStatesOnlyIn = false;
                // For a root class with an inheritor, same-named states from the inheritor are
                // removed using StateNameComparer. In that branch the flag stays false, so a
                // non-null intro is always shown. Otherwise the flag is true when every visible
                // state is owned, because then nothing is inherited and the link is suppressed.
                if (baseFacility != null && baseFacility.IsRootClass() && inheritor != null)
                {
                    myOwnStates = myOwnStates.Except(inheritor.GetStates().dYX, new StateNameComparer());
                }
                else
                {
                    shouldWriteStatesOnlyIn = (myOwnStates.Count() == myStates.Count());
                }

                // WriteTable always writes the States heading, even when the own-state list is
                // empty.
                WriteTable(writer: writer,
                    reference: baseElement.ExpressionIdentifier,
                    inherit: false,
                    intro: shouldWriteStatesOnlyIn ? null : intro,
                    info: myOwnStates,
                    title: "States",
                    baseRef: baseRef,
                    rowAction: state => string.Format("<tr><td>{0}</td><td>{1}</td><td><a href=\"#{2}_statedef\">{3}</a></td></tr>", state.Name, state.Description ?? string.Empty, state.GetXmlElementName(), CsvEscaping.A(state.GetXmlElementName())),
                    headings: new[] { "Name", "Description", "Type" });
            }

            var keywords = FunctionLookup.GetFunctionNames(baseElement, null, true, true, true, true, true, true);
            if (keywords.Count > 0)
            {
                // Non-root facilities clear the list. Placed objects therefore get a Functions
                // heading and possibly an inherits line, but no table. Element definitions are not
                // facilities, so they keep their functions.
                if (baseFacility != null && !baseFacility.IsRootClass())
                {
                    keywords.Clear();
                }

                // Keeps only functions whose method is declared on the element's exact runtime
                // type, which drops those declared on base classes. The query is lazy, and
                // WriteTable enumerates it twice (Any, then foreach), so the info lookups run
                // twice.
                var sortedKeywords = from k in keywords.OrderBy(k => k)
                    select new { Name = k, Info = FunctionLookup.GetFunctionInfo(baseElement, k) }
                    into p
                    where p.Info.Method.DeclaringType == baseElement.GetType()
                    select p;

                WriteTable(writer, baseElement.ExpressionIdentifier, false, intro: intro, baseRef: baseRef, info: sortedKeywords, title: "Functions", rowAction: kw =>
                {
                    string name = kw.Name;
                    string description = kw.Info.Description;
                    string[] parameters = kw.Info.Arguments;
                    return string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", (parameters != null && parameters.Length != 0) ? string.Format("{0}({1})", name, string.Join(", ", parameters)) : name, description ?? string.Empty, GetTypeString(kw.Info));
                }, headings: new[] { "Name", "Description", "Return Type" });
            }

            // Events follow the same ownership and inheritor logic as states, comparing by name
            // through EventNameComparer.
            var events = baseElement.GetEvents().Cky.Where(e => !e.IsPrivate());
            if (events.Any())
            {
                var myOwnEvents = events.Where(e => e.IsOwnedBy(baseElement));
                var shouldWriteEventsOnlyIn = false;
                if (baseFacility != null && baseFacility.IsRootClass() && inheritor != null)
                {
                    myOwnEvents = myOwnEvents.Except(inheritor.GetEvents().Cky, new EventNameComparer());
                }
                else
                {
                    shouldWriteEventsOnlyIn = (myOwnEvents.Count() == events.Count());
                }

                WriteTable(writer: writer,
                    reference: baseElement.ExpressionIdentifier,
                    inherit: false,
                    intro: shouldWriteEventsOnlyIn ? null : intro,
                    info: myOwnEvents,
                    title: "Events",
                    baseRef: baseRef,
                    rowAction: eventDefinition => string.Format("<tr><td>{0}</td><td>{1}</td></tr>", eventDefinition.Name, eventDefinition.Description ?? string.Empty),
                    headings: new[] { "Name", "Description" });
            }
        }

        private void WriteObjectDefinitions(StreamWriter writer)
        {
            // The set collapses repeats under FacilityModel's own equality. The Distinct below
            // further merges entries that share a model id.
            var definitions = new HashSet<FacilityModel>();
            foreach (var reference in _runner.GetFacilityModel().GetDefinitionRegistry().AllReferencesIncludingDefinitions)
            {
                foreach (var element in SequenceHelper.A(reference.Definition, m => m.ParentFacility, m => m != null))
                {
                    definitions.Add(element);
                }
            }

            // false sorts before true, so placed (non-root) objects come first and root classes
            // last, each group ordered by identifier.
            var orderedDefinitions = from d in definitions.Distinct(new ObjectIdentityComparer())
                orderby d.IsRootClass(), d.ExpressionIdentifier
                select d;
            // Both filtered queries are lazy and are re-evaluated on every Any or Select that
            // touches them.
            var objectDefinitions = from p in orderedDefinitions
                where !p.IsRootClass()
                select p;
            var lDefinitions = from p in orderedDefinitions
                where p.IsRootClass()
                select p;
            writer.WriteLine("<h2 id=\"objects_header\">Objects</h2>");
            if (objectDefinitions.Any())
            {
                writer.WriteLine("<h3>Placed Objects</h3>");
                writer.WriteLine("<ul>{0}</ul>", string.Join(string.Empty, objectDefinitions.Select(o => string.Format("<li><a href=\"#{0}_objdef\">{0}</a></li>", o.ExpressionIdentifier))));
            }

            // The Base Objects heading and list are always written, even when there are no root
            // classes. The Placed Objects heading above is conditional.
            writer.WriteLine("<h3>Base Objects</h3>");
            writer.WriteLine("<ul>{0}</ul>", string.Join(string.Empty, lDefinitions.Select(o => string.Format("<li><a href=\"#{0}_objdef\">{0}</a></li>", o.ExpressionIdentifier))));
            foreach (var modelObject in orderedDefinitions)
            {
                FacilityModel baseElement = null;
                string inheritsFrom = null;
                // A root class whose runtime type is a subclass of FacilityModel inherits from its
                // implicit base class, and a non-root object inherits from its parent facility. A
                // root of exactly FacilityModel type has no base, so inheritsFrom stays null and
                // no intro is written.
                if (modelObject.IsRootClass() && modelObject.GetType() != typeof(FacilityModel))
                {
                    baseElement = modelObject.GetImplicitBaseClass();
                    inheritsFrom = baseElement.ExpressionIdentifier;
                }
                else if (!modelObject.IsRootClass())
                {
                    baseElement = modelObject.ParentFacility;
                    inheritsFrom = baseElement.ExpressionIdentifier;
                }

                WritePanel(writer: writer,
                    id: string.Format("{0}_objdef", modelObject.ExpressionIdentifier),
                    title: modelObject.ExpressionIdentifier,
                    intro: inheritsFrom != null ? string.Format("<p>Inherits from <a href=\"#{0}_objdef\">{0}</a></p>", inheritsFrom) : null,
                    bodyAction: () =>
                    {
                        // inheritsFrom becomes the intro for every table. With a base named B, the
                        // link built in WriteTable targets #B_objdef_States, which is the heading
                        // id B's own panel wrote for its States table.
                        WriteElementDefinition(baseElement: (ElementDefinitionBase)modelObject, writer: writer, baseRef: "objdef", intro: inheritsFrom, inheritor: baseElement);
                        // Only public elements are considered. Own elements are listed, and their
                        // Type column links to the element section through ParentName.
                        var elements = modelObject.Elements3.Where(e => e.IsPublic());
                        if (elements.Any())
                        {
                            var myOwnElements = elements.Where(e => e.IsOwnedBy(modelObject));
                            var shouldWriteElementOnlyIn = myOwnElements.Count() == elements.Count();
                            WriteTable(writer, modelObject.ExpressionIdentifier, false, shouldWriteElementOnlyIn ? null : inheritsFrom, "objdef", myOwnElements, "Elements", ie => string.Format("<tr><td>{0}</td><td>{1}</td><td><a href=\"#{2}_elementdef\">{2}</a></td></tr>", ie.Name, ie.Description ?? string.Empty, ie.ParentName), new[] { "Name", "Description", "Type" });
                        }
                    });
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first match wins. Special functions link to their
        /// state's definition or fall back to "Element". Then come non-default units, a double
        /// return type giving Real, the listed result types, and finally Any. A double-returning
        /// function that also has units therefore reports its units, not Real.
        /// </summary>
        private string GetTypeString(FunctionInfo info)
        {
            if (info.IsSpecial)
            {
                if (info.StateReference?.Definition() != null)
                {
                    // Facility definitions link into the Objects section and all others into the
                    // Elements section. There the anchor uses the raw identifier, and only the
                    // visible text is escaped.
                    if (info.StateReference.Definition() is FacilityModel)
                    {
                        return $"<a href=\"#{info.StateReference.Definition().ExpressionIdentifier}_objdef\">{info.StateReference.Definition().ExpressionIdentifier}</a>";
                    }

                    return string.Format("<a href=\"#{0}_elementdef\">{1}</a>", info.StateReference.Definition().ExpressionIdentifier, CsvEscaping.A(info.StateReference.Definition().ExpressionIdentifier));
                }

                return "Element";
            }

            if (info.Units != default)
            {
                return info.Units.ToString();
            }

            if (info.Method.ReturnType == typeof(double))
            {
                return "Real";
            }

            if (info.ResultType == Dorvetec.ExpressionResultType.Location)
            {
                return "Location";
            }

            if (info.ResultType == Dorvetec.ExpressionResultType.ScheduleReference)
            {
                return "Schedule";
            }

            if (info.ResultType == Dorvetec.ExpressionResultType.TaskReference)
            {
                return "Task";
            }

            if (info.ResultType == Dorvetec.ExpressionResultType.StockReplenishmentOrderReference)
            {
                return "MaterialOrderDetail";
            }

            return "Any";
        }

        /// <summary>
        /// The heading is always written, with the id reference_baseRef_title. inherit only
        /// controls whether the visible reference passes through CsvEscaping.A. The table is
        /// written only when info has items, and info is enumerated twice, once by Any and once by
        /// the loop.
        /// </summary>
        private void WriteTable<T>(StreamWriter writer, string reference, bool inherit, string intro, string baseRef, IEnumerable<T> info, string title, Func<T, string> rowAction, params string[] headings)
        {
            writer.WriteLine("<h4 id=\"{0}_{2}_{1}\">{3} {1}</h4>", reference, title, baseRef, inherit ? CsvEscaping.A(reference) : reference);
            if (intro != null)
            {
                // Links to the id the base's own WriteTable call produced: intro_baseRef_title,
                // with the title lower-cased only in the visible sentence.
                writer.WriteLine("<p>Inherits all {0} from <a href=\"#{1}_{3}_{2}\">{1} {2}</a></p>", title.ToLowerInvariant(), intro, title, baseRef);
            }

            if (info.Any())
            {
                writer.WriteLine("<table class=\"table table-striped\">");
                writer.WriteLine("<thead>");
                writer.WriteLine("<tr>");
                foreach (var heading in headings)
                {
                    writer.WriteLine("<th>{0}</th>", heading);
                }

                writer.WriteLine("</tr>");
                writer.WriteLine("</thead>");
                writer.WriteLine("<tbody>");
                foreach (var member in info)
                {
                    writer.WriteLine(rowAction(member));
                }

                writer.WriteLine("</tbody>");
                writer.WriteLine("</table>");
            }
        }

        /// <summary>
        /// Opens html, body and the container div. WriteFooter closes exactly these three, so the
        /// two must stay paired. The page title uses the runner's Name.
        /// </summary>
        private void WriteHeader(StreamWriter writer)
        {
            writer.WriteLine("<!DOCTYPE html>");
            writer.WriteLine("<html>");
            writer.WriteLine("<head>");
            writer.WriteLine("<title>{0} Reference Guide</title>", _runner.Name);
            writer.WriteLine("<link href=\"http://netdna.bootstrapcdn.com/bootstrap/3.1.1/css/bootstrap.min.css\" rel=\"stylesheet\">");
            writer.WriteLine("</head>");
            writer.WriteLine("<body>");
            writer.WriteLine("<div class=\"container\">");
        }

        private void WriteFooter(StreamWriter writer)
        {
            writer.WriteLine("</div>");
            writer.WriteLine("</body>");
            writer.WriteLine("</html>");
        }

        /// <summary>
        /// Two definitions count as one when their model ids match. The hash is taken from the same
        /// id, keeping it consistent with Equals.
        /// </summary>
        private class ObjectIdentityComparer : IEqualityComparer<FacilityModel>
        {
            public bool Equals(FacilityModel x, FacilityModel y)
            {
                return x.GetModelId() == y.GetModelId();
            }

            public int GetHashCode(FacilityModel obj)
            {
                return obj.GetModelId().GetHashCode();
            }
        }

        /// <summary>
        /// Used with Except, so an inherited event with the same name is dropped even when it is a
        /// separate object.
        /// </summary>
        private class EventNameComparer : IEqualityComparer<EventDefinition>
        {
            public bool Equals(EventDefinition x, EventDefinition y)
            {
                return x.Name == y.Name;
            }

            public int GetHashCode(EventDefinition obj)
            {
                return obj.Name.GetHashCode();
            }
        }

        /// <summary>
        /// Lets Except drop a root class's states that share a name with one of the inheritor's
        /// states, regardless of object identity.
        /// </summary>
        private class StateNameComparer : IEqualityComparer<StateVariable2>
        {
            public bool Equals(StateVariable2 x, StateVariable2 y)
            {
                return x.Name == y.Name;
            }

            public int GetHashCode(StateVariable2 obj)
            {
                return obj.Name.GetHashCode();
            }
        }
    }
}
