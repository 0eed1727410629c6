/*
 * Keeps a model's log expressions in a bindable list, caches their evaluated results, and turns
 * list edits into events on a container. LogExpressionCollection routes inserts and removals to
 * abstract Notify hooks that subclasses implement, and reads and writes the whole list as one XML
 * element. LogExpressionResultStore evaluates a collection at start and end times and keeps one
 * value per expression, which it can also write as binary. LogExpressionContainer raises Inserted,
 * Removed and Changed events, edits the model's list, and packs state from a change into a value
 * that ProcessInsertion accepts back.
 */
using Dorvetec;
using Dorvetec.Containers;
using GalteZa;
using BrideLin;
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Parsing;
using AddInContexts;
using App.Expressions2;
using App.Expressions3;
using App.Elements;
using App.Facility;
using AutoCompleteProviders;
using AddInRegistry;
using ValueProviders;

namespace App.Expressions2;


/// <summary>
/// Add, Insert, Remove, RemoveAt and AddNew all end in the InsertItem or RemoveItem overrides and
/// so in a Notify hook. InsertAndNotify and RemoveAndNotify call the base methods directly, so they
/// can pass an undo state in or return the hook's result without a second notification.
/// </summary>
internal abstract class LogExpressionCollection<T> : BindingList<T>, ILogExpressions, IDorvetecCollection<ILogExpression>, IEnumerable<ILogExpression>, IEnumerable, IMutableDorvetecCollection<ILogExpression> where T: LogExpressionBase
{
    public LogExpressionCollection(FacilityModel curElement_IDispExt)
    {
        this.model = curElement_IDispExt;
    }
    /// <summary>
    /// Passed to every expression created through AddNew, and used by WriteXml to choose which
    /// items are written.
    /// </summary>
    private readonly FacilityModel model;
    protected FacilityModel Model
    {
        get
        {
            return this.model;
        }
    }
    protected override Object AddNewCore()
    {
        // BindingList.AddNew calls this method, and base.Add goes through the InsertItem override,
        // so the new expression is announced with a null undo state.
        var newLogExpression = this.CreateLogExpression(this.model);
        base.Add(newLogExpression);
        return newLogExpression;
    }
    protected abstract T CreateLogExpression(FacilityModel logExpressionContainer);
    /// <summary>
    /// Scans in list order and returns the first match. T is a class, so the result is null when
    /// nothing matches.
    /// </summary>
    public T Find(Predicate<T> predicate)
    {
        foreach (var item in this)
        {
            if (predicate(item))
            {
                return item;
            }
        }
        return default(T);
    }
    /// <summary>
    /// Notification follows the base insert, so the item is already at index when subclasses react.
    /// On this path the undo state is always null.
    /// </summary>
    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        this.NotifyLogExpressionInserted(item, index, null);
    }
    protected abstract void NotifyLogExpressionInserted(T item, int index, Object undoState);
    protected override void RemoveItem(int index)
    {
        // The item is read before the base removal because afterwards index points at the next
        // item or past the end.
        var removedItem = base[index];
        base.RemoveItem(index);
        // The hook's return value is dropped here; RemoveAndNotify is the path that returns it.
        this.NotifyLogExpressionRemoved(removedItem);
    }
    /// <summary>
    /// Finds the item with IndexOf and returns whatever NotifyLogExpressionRemoved returns. An item
    /// that is not in the list yields null and raises no notification. Calling base.RemoveItem
    /// skips the override, so the hook runs once.
    /// </summary>
    public Object RemoveAndNotify(T item)
    {
        var index = base.IndexOf(item);
        if (index != -1)
        {
            base.RemoveItem(index);
            return this.NotifyLogExpressionRemoved(item);
        }
        return null;
    }
    protected abstract Object NotifyLogExpressionRemoved(T item);
    /// <summary>
    /// Counterpart of RemoveAndNotify. Calling base.InsertItem skips the override, so the hook runs
    /// once and receives the caller's undoState instead of null.
    /// </summary>
    public void InsertAndNotify(int index, T item, Object undoState)
    {
        base.InsertItem(index, item);
        this.NotifyLogExpressionInserted(item, index, undoState);
    }
    /// <summary>
    /// Only ItemChanged is forwarded, because additions and removals are already reported through
    /// InsertItem and RemoveItem. Base listeners run before the subclass hook.
    /// </summary>
    protected override void OnListChanged(ListChangedEventArgs args)
    {
        base.OnListChanged(args);
        if (args.ListChangedType == ListChangedType.ItemChanged)
        {
            this.NotifyLogExpressionChanged(this.Items[args.NewIndex], args.NewIndex);
        }
    }
    protected abstract void NotifyLogExpressionChanged(T logExpression, int index);
    protected abstract String LogExpressionsXmlElement { get; }
    protected virtual void WriteXmlAttributes(XmlWriter writer)
    {
    }
    /// <summary>
    /// An empty list writes nothing at all. Otherwise the method writes the wrapper element, the
    /// subclass attributes, and then only the expressions owned by this model. A list that holds
    /// only expressions owned elsewhere therefore still produces an empty wrapper element.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
        if (this.Count > 0)
        {
            writer.WriteStartElement(this.LogExpressionsXmlElement);
            this.WriteXmlAttributes(writer);
            foreach (var logExpression in this)
            {
                if (logExpression.IsOwnedBy(this.model))
                {
                    logExpression.WriteXml(writer);
                }
            }
            writer.WriteEndElement();
        }
    }
    /// <summary>
    /// ReadXml keeps whatever this returns and hands it to AfterReadXml when the element ends.
    /// </summary>
    protected virtual Object ReadXmlAttributes(XmlReader reader)
    {
        return null;
    }
    protected abstract T CreateFromXml(XmlReader reader, LoadContext projectPreset);
    protected virtual void AfterReadXml(Object readData)
    {
    }
    ILogExpression IDorvetecCollection<ILogExpression>.this[int index]
    {
        get
        {
            return (ILogExpression)this.Items[index];
        }
    }

    /// <summary>
    /// Goes through AddNew, so the subclass creates the item with this model and it is announced
    /// like any other insert.
    /// </summary>
    ILogExpression IMutableDorvetecCollection<ILogExpression>.Create()
    {
        return (ILogExpression)this.AddNew();
    }

    /// <summary>
    /// A null element throws ArgumentNullException, and an ILogExpression that is not a T throws
    /// InvalidOperationException. A T that is not in the list returns false. The removal runs
    /// through the RemoveItem override, so it is announced.
    /// </summary>
    bool IMutableDorvetecCollection<ILogExpression>.Remove(ILogExpression element)
    {
        if (element == null)
        {
            throw new ArgumentNullException();
        }
        var logExpression = element as T;
        if (logExpression == null)
        {
            throw new InvalidOperationException();
        }
        return this.Remove(logExpression);
    }

    /// <summary>
    /// The range is checked before anything is removed. Then the item at the same index is removed
    /// count times, because each removal shifts the later items down. For index 1 and count 2 on
    /// five items, items 1 and 2 go and the old item 3 ends up at index 1. Each RemoveAt is
    /// announced separately.
    /// </summary>
    void IMutableDorvetecCollection<ILogExpression>.RemoveRange(int index, int count)
    {
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException("index");
        }
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException("count");
        }
        if (index + count > this.Count)
        {
            throw new ArgumentException("index and count do not denote a valid range within the collection");
        }
        for (var i = 0; i < count; i++)
        {
            this.RemoveAt(index);
        }
    }
    /// <summary>
    /// The lambdas capture readData, so the value returned by ReadXmlAttributes reaches
    /// AfterReadXml. The handler lambda reports success when CreateFromXml returns a non-null
    /// expression.
    /// </summary>
    public bool ReadXml(XmlReader reader, LoadContext projectPreset)
    {
        Object readData = null;
        return global::Parsing.XmlHelper.A((XmlReader)reader, this.LogExpressionsXmlElement, (global::Parsing.XmlHelper.ElementReadAction)(elementReader => readData = this.ReadXmlAttributes(elementReader)), (global::Parsing.XmlHelper.ElementStarter)null, (global::Parsing.XmlHelper.ElementHandler)(elementReader => this.CreateFromXml(reader, projectPreset) != null),
            (global::Parsing.XmlHelper.ElementEnder)(elementReader => this.AfterReadXml(readData)));
    }
    IEnumerator<ILogExpression> IEnumerable<ILogExpression>.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}





/// <summary>
/// Holds one cached value per expression. Evaluate and the setters fill it, and GetValue,
/// TryGetValue and WriteBinary read it. Keys are compared by the expressions' Equals and
/// GetHashCode. An entry stays until Remove or RemoveMatching drops it.
/// </summary>
internal class LogExpressionResultStore<T, TCollection> where T: LogExpressionBase where TCollection: LogExpressionCollection<T>
{
    private readonly Dictionary<T, LogExpressionBase.IExpressionValue> results = new Dictionary<T, LogExpressionBase.IExpressionValue>();
    [global::System.ComponentModel.Browsable(false)]
    public IEnumerable<KeyValuePair<T, LogExpressionBase.IExpressionValue>> ResultEntries
    {
        get
        {
            return results;
        }
    }
    /// <summary>
    /// A null collection does nothing. An expression of the requested type stores its current
    /// value. A ValueChange expression is evaluated on every pass: a StartTimeValue pass stores its
    /// start value, and an EndTimeValue pass replaces that value with the end value's
    /// DifferenceFrom the start. If no start value was stored, the end pass does nothing. A null
    /// evaluated value leaves any earlier entry in place.
    /// </summary>
    public void Evaluate(LogExpressionEvaluationType type, TCollection logExpressions, ObjectRunSpace ioPortRunSpace, ObjectRunSpace processParameterRunSpace, ObjectRunSpace resourceParameterRunSpace, IRunSpaceContext runSpaceSizeModifier = null, ElementRunSpace extenderElementRunSpace = null)
    {
        if (logExpressions == null)
        {
            return;
        }
        // Expressions whose type is neither the requested one nor ValueChange are skipped.
        foreach (var logExpression in logExpressions)
        {
            if (logExpression.EvaluationType != type && logExpression.EvaluationType != LogExpressionEvaluationType.ValueChange)
            {
                continue;
            }
            var logExpressionValue = logExpression.EvaluateValue(ioPortRunSpace, processParameterRunSpace, resourceParameterRunSpace, runSpaceSizeModifier, extenderElementRunSpace);
            if (logExpressionValue != null)
            {
                if (logExpression.EvaluationType == LogExpressionEvaluationType.ValueChange)
                {
                    if (type == LogExpressionEvaluationType.StartTimeValue)
                    {
                        results[logExpression] = logExpressionValue;
                    }
                    else if (type == LogExpressionEvaluationType.EndTimeValue)
                    {
                        LogExpressionBase.IExpressionValue enteredLogExpressionValue = null;
                        // A second EndTimeValue pass with no StartTimeValue pass in between takes
                        // the difference from the stored difference, not from a start value.
                        if (results.TryGetValue(logExpression, out enteredLogExpressionValue))
                        {
                            results[logExpression] = logExpressionValue.DifferenceFrom(enteredLogExpressionValue);
                        }
                    }
                }
                else
                {
                    results[logExpression] = logExpressionValue;
                }
            }
        }
    }
    /// <summary>
    /// Returns the cached value only for a StartTimeValue expression or when force is set. The
    /// value is converted through IExpressionValue.GetValue using the expression's unit type. Every
    /// other case, and a missing entry, gives null.
    /// </summary>
    public Object GetValue(T logExpression, IUnitContext runSpaceSearchData, bool force)
    {
        if (logExpression.EvaluationType == LogExpressionEvaluationType.StartTimeValue | force)
        {
            LogExpressionBase.IExpressionValue cachedLogExpressionValue = null;
            if (results.TryGetValue(logExpression, out cachedLogExpressionValue))
            {
                return cachedLogExpressionValue.GetValue(runSpaceSearchData, logExpression.GetUnitType());
            }
        }
        return null;
    }
    public void Remove(T logExpression)
    {
        results.Remove(logExpression);
    }
    public void SetResultFromObject(T logExpression, Object logExpressionValue)
    {
        // An object that is not an IExpressionValue becomes null and is still stored, so
        // TryGetValue then returns true with a null value.
        var value = logExpressionValue as LogExpressionBase.IExpressionValue;
        SetResult(logExpression, value);
    }
    /// <summary>
    /// Drops the cached result only when the changed property is one of three names taken from
    /// ResourceStrings; a change to any other property keeps the result.
    /// </summary>
    public void RemoveMatching(T logExpression, String propertyName)
    {
        if (propertyName == ResourceStrings.uD() || propertyName == ResourceStrings.aXq() || propertyName == ResourceStrings.uc())
        {
            results.Remove(logExpression);
        }
    }
    public void SetResult(T logExpression, LogExpressionBase.IExpressionValue logExpressionValue)
    {
        results[logExpression] = logExpressionValue;
    }
    /// <summary>
    /// These one-line members forward to the methods above, so callers can use either name.
    /// </summary>
    public void SetValue(T logExpression, LogExpressionBase.IExpressionValue logExpressionValue) => SetResult(logExpression, logExpressionValue);
    public void SetValue(T logExpression, Object logExpressionValue) => SetResultFromObject(logExpression, logExpressionValue);
    public bool TryGetValue(T logExpression, out LogExpressionBase.IExpressionValue logExpressionValue) => results.TryGetValue(logExpression, out logExpressionValue);
    public void RemoveExpression(T logExpression) => Remove(logExpression);
    public void Invalidate(T logExpression, String propertyName) => RemoveMatching(logExpression, propertyName);
    public void PropertyChanged(T logExpression, String propertyName) => RemoveMatching(logExpression, propertyName);
    /// <summary>
    /// The layout is a 4-byte int header 0x101, a 16-bit count, and then, for each container item,
    /// its 16-bit index followed by either a DataFormat byte and the value's own bytes or a single
    /// 0xFF byte when no result is cached. With no cached results, only the header and a count of 0
    /// are written. For two items where only the first has a result, the values are 0x101, 2, 0,
    /// format, value, 1, 0xFF. Convert.ToInt16 throws OverflowException above 32767 items.
    /// </summary>
    public void WriteBinary(BinaryWriter writer, TCollection container)
    {
        writer.Write(0x101);
        if (results == null || results.Count == 0)
        {
            writer.Write(Convert.ToInt16(0));
            return;
        }
        writer.Write(Convert.ToInt16(container.Count));
        for (var i = 0; i < container.Count; i++)
        {
            var logExpression = container[i];
            writer.Write(Convert.ToInt16(i));
            LogExpressionBase.IExpressionValue logExpressionValue;
            if (results.TryGetValue(logExpression, out logExpressionValue))
            {
                writer.Write((byte) logExpression.DataFormat);
                logExpressionValue.WriteToBinary(writer);
            }
            else
            {
                writer.Write((byte) 0xFF);
            }
        }
    }
    public bool TryGetResult(T logExpression, out LogExpressionBase.IExpressionValue value)
    {
        return results.TryGetValue(logExpression, out value);
    }
}


/// <summary>
/// Connects a model's expression list to Inserted, Removed and Changed events and to optional hook
/// and unhook delegates. ProcessChange returns a tuple that holds the handlers' Primary and
/// Secondary values and the unhook result. Passing that tuple back as ProcessInsertion's undoState
/// gives the Inserted handlers those values again and hands the unhook result to hookExpression.
/// </summary>
internal class LogExpressionContainer<T> where T: LogExpressionBase
{
    private readonly FacilityModel model;
    private readonly LogExpressionCollection<T> logExpressions;
    /// <summary>
    /// Given the argument of the lambdas passed to model.A, returns the expression list that
    /// ProcessInsertion and ProcessChange edit.
    /// </summary>
    private readonly Func<FacilityModel, LogExpressionCollection<T>> logExpressionsGetter;
    /// <summary>
    /// Optional. ProcessChange calls it after taking the expression out of the list and returns its
    /// result as the second tuple item.
    /// </summary>
    private readonly Func<T, Object> unhookExpression;
    /// <summary>
    /// Optional. Called near the end of ProcessInsertion with the undo state's second item, which
    /// is the value unhookExpression returned.
    /// </summary>
    private readonly Action<T, Object> hookExpression;
    public LogExpressionContainer(FacilityModel curElement_IDispExt, LogExpressionCollection<T> indexedLogExpressions, Func<FacilityModel, LogExpressionCollection<T>> indexedLogExpressionsGetter, Func<T, Object> unhookExpression, Action<T, Object> hookExpression)
    {
        this.model = curElement_IDispExt;
        this.logExpressions = indexedLogExpressions;
        this.logExpressionsGetter = indexedLogExpressionsGetter;
        this.unhookExpression = unhookExpression;
        this.hookExpression = hookExpression;
    }
    public class LogExpressionEventArgs: EventArgs
    {
        public LogExpressionEventArgs(T logExpression, int? index = null)
        {
            this.Item = logExpression;
            this.Index = index;
        }
        public T Item { get; }
        /// <summary>
        /// Null for Removed and Changed events, which are raised without an index.
        /// </summary>
        public int? Index { get; }
        /// <summary>
        /// Changed handlers may set these, and RaiseChanged collects them. RaiseInserted fills them
        /// from the undo state.
        /// </summary>
        public Object PrimaryValue { get; set; }
        public Object SecondaryValue { get; set; }
    }
    public event EventHandler<LogExpressionEventArgs> Inserted;
    public void AddInsertedHandler(EventHandler<LogExpressionEventArgs> handler)
    {
        Inserted += handler;
    }
    public void RemoveInsertedHandler(EventHandler<LogExpressionEventArgs> handler)
    {
        Inserted -= handler;
    }
    /// <summary>
    /// A non-null undoState must be a Tuple&lt;Object, Object&gt;. Any other object makes the
    /// as-cast null, and reading Item1 then throws NullReferenceException.
    /// </summary>
    private void RaiseInserted(T logExpression, int index, Object undoState)
    {
        var args = new LogExpressionEventArgs(logExpression, index);
        if (undoState != null)
        {
            args.PrimaryValue = (undoState as Tuple<Object, Object>).Item1;
            args.SecondaryValue = (undoState as Tuple<Object, Object>).Item2;
        }
        if (Inserted != null)
        {
            Inserted(this, args);
        }
    }
    internal void ProcessInsertion(T logExpression, int index, Object undoState)
    {
        // undoState is expected in the form ProcessChange returns: Item1 holds the handlers' tuple
        // and Item2 holds the unhook result. Null or a non-tuple means no event values and a null
        // hook argument.
        var undoStateData = undoState as Tuple<Object, Object>;
        this.RaiseInserted(logExpression, index, undoStateData?.Item1);
        this.model.A(collection =>
        {
            var logExpressions = this.logExpressionsGetter(collection);
            logExpressions.Insert(index, logExpression);
        });
        this.model.RaiseElementRemoved(logExpression);
        this.hookExpression?.Invoke(logExpression, undoStateData?.Item2);
        // The model update comes last, after the event, the list edit and the hook have run.
        this.model.Update(FacilityModel.ChangeKind.glt);
    }
    public event EventHandler<LogExpressionEventArgs> Removed;
    public void AddRemovedHandler(EventHandler<LogExpressionEventArgs> handler)
    {
        Removed += handler;
    }
    public void RemoveRemovedHandler(EventHandler<LogExpressionEventArgs> handler)
    {
        Removed -= handler;
    }
    private void RaiseRemoved(T logExpression)
    {
        if (Removed != null)
        {
            Removed(this, new LogExpressionEventArgs(logExpression));
        }
    }
    /// <summary>
    /// Raises Removed and updates the model without editing any list.
    /// </summary>
    internal void ProcessRemoval(T logExpression, int index)
    {
        this.RaiseRemoved(logExpression);
        this.model.Update(FacilityModel.ChangeKind.glt);
    }
    public event EventHandler<LogExpressionEventArgs> Changed;
    public void AddChangedHandler(EventHandler<LogExpressionEventArgs> handler)
    {
        Changed += handler;
    }
    public void RemoveChangedHandler(EventHandler<LogExpressionEventArgs> handler)
    {
        Changed -= handler;
    }
    /// <summary>
    /// Handlers run synchronously and may set PrimaryValue and SecondaryValue on the shared args.
    /// The returned tuple holds what they left there, or two nulls when there are no handlers.
    /// </summary>
    private Object RaiseChanged(T logExpression)
    {
        var args = new LogExpressionEventArgs(logExpression);
        if (this.Changed != null)
        {
            this.Changed(this, args);
        }
        return Tuple.Create<Object, Object>(args.PrimaryValue, args.SecondaryValue);
    }
    /// <summary>
    /// Changed handlers run first, while the expression is still in the list. Then come the model
    /// notification, removal from the model's list, unhook and update. The returned tuple is the
    /// undo state that ProcessInsertion accepts.
    /// </summary>
    internal Object ProcessChange(T logExpression)
    {
        var undoState = this.RaiseChanged(logExpression);
        this.model.RaiseElementRemovedNotify(logExpression);
        this.model.A(collection =>
        {
            var logExpressions = this.logExpressionsGetter(collection);
            logExpressions.Remove(logExpression);
        });
        Object parameter = null;
        if (unhookExpression != null)
        {
            parameter = unhookExpression(logExpression);
        }
        this.model.Update(FacilityModel.ChangeKind.glt);
        return Tuple.Create(undoState, parameter);
    }
    /// <summary>
    /// Single-letter aliases that forward to ProcessInsertion, ProcessChange and ProcessRemoval.
    /// </summary>
    internal void a(T logExpression, int index, Object undoState) => ProcessInsertion(logExpression, index, undoState);
    internal Object B(T logExpression) => ProcessChange(logExpression);
    internal void A(T logExpression, int index) => ProcessRemoval(logExpression, index);
}
