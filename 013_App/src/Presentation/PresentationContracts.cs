using System;
using System.Drawing;
using System.Threading;
using AldaLix;
using App.Facility;
using App.Model2;
using Displays;

namespace Presentation
{
	/// <summary>
	/// Where the mouse hits a process diagram's node or handle (Link2): not at all, inside it, or on
	/// its leading edge.
	/// </summary>
	internal enum ViewKind
	{
		None = 0,
		Inside = 1,
		Edge = 2,
		// The connector grid selects the exit of a connector cell clicked inside.
		CxY = Inside,
	}

	internal interface IRowLayout
	{
		Link2 RowColFromPosition(int x, int y);
		Rectangle NameBounds { get; }
		Rectangle StepNameBounds(int row, int column);
	}

	internal interface IProcessInfo
	{
		string Name { get; }
		bool Enabled { get; }
		bool IsInterfaceProcess { get; }
	}

	internal interface IRectangleEditor
	{
		double Width { get; set; }
		double Length { get; set; }
		Vector3 Center { get; set; }
		double RectangleRotation { get; set; }
		AgentPopulations.ChangeKind Context { get; }
		IDisplayContainer InteractionObject { get; }
	}

	internal interface ILookSettings
	{
		string LookIndex { get; set; }
		float MinimumValue { get; set; }
		float MaximumValue { get; set; }
		int Ticks { get; set; }
	}

	internal enum PortKind
	{
		Input = 0,
		Output = 1,
		Numeric = 2,
		Text = 3,
	}

	internal struct LayoutCell
	{
		public int Row;
		public int Column;
		public CellModel.ExitState Link;
		public GridRenderer.AnchorSide Side;
	}

	internal interface IRemoteCaller
	{
		/// <summary>
		/// messageArgs is a ReadOnlySpan, a ref struct the implementation cannot keep in a field or
		/// lambda; copy it to an array to use the bytes after returning. returnType must be set on
		/// every normal return.
		/// </summary>
		object CallMethod(object target, MethodIdentifier method, Type[] argumentTypes, ReadOnlySpan<byte> messageArgs, out Type returnType);
	}

	internal enum ProcessNodeKind
	{
		Begin = 0,
		End = 1,
		Step = 2,
		Available = 3,
		Branch = 4,
		Exit = 5,
		Connector = 6,
		// Message kinds of the remoting protocol, under the values the other end of the connection uses.
		MethodCall = End,
		MethodCallResult = Step,
		RemoteEvent = Available,
		RemoteEventResult = Branch,
		MethodCallException = Exit,
		DropReference = Connector,
	}

	/// <summary>
	/// This interface is IDisposable, so whoever creates a reporter owns its disposal; a using
	/// block also covers early exits.
	/// </summary>
	internal interface IProgressReporter : IDisposable
	{
		void OnProgress(string message, double fraction);
	}

	internal interface IQueueSettings
	{
		string QueueStateName { get; set; }
	}

	internal interface ISizeHolder
	{
		object GetSize();
		void SetSize(object size);
	}

	internal interface IExpressionHost
	{
		bool InForceRecompileExpressions { get; }
		AgentPopulations.ChangeKind Context { get; }
		AttachedObjectType AssociatedObjectInstance { get; }
		/// <summary>
		/// The default true is fixed at each call site compiled against this interface; an
		/// implementation's own default is not used there.
		/// </summary>
		void NotifyDataSourceUpdated(bool refresh = true);
		string FixedArgumentValue { get; }
		bool SupportsSeries { get; }
		bool SupportsColor { get; }
	}

	/// <summary>
	/// Normal is 2, not 0, so default(ZoomLevel) is Smallest; set a starting level explicitly.
	/// </summary>
	internal enum ZoomLevel
	{
		Smallest = 0,
		Small = 1,
		Normal = 2,
		Large = 3,
		Largest = 4,

		// The part of a chart's data an expression binding feeds.
		Series = 5,
		Argument = 6,
		Value = 7,
		Color = 8,
		// The series label takes any column; the argument label needs a time column on status plots.
		CZN = Series,
		CZM = Argument,
		// The two kinds that need a numeric column or state.
		CZl = Value,
		CZm = Color,
	}

	internal interface IViewHost
	{
		ConnectorGrid Context { get; }
		int Width { get; }
		int Height { get; }
		Point PointToClientControlMousePosition { get; }
		Rectangle ClientRectangle { get; }
		int ViewOffsetX { get; }
		bool IsScrolling { get; }
		Color? ParentBackgroundColor { get; }
		Image InheritedProcessImage { get; }
		Image InterfaceProcess { get; }
		Image OverriddenProcess { get; }
		Image lightningbolt { get; }
		Image BreakpointSmall { get; }
		string BeginNodeLabel { get; }
		string EndNodeLabel { get; }
		string AvailableNodeInteractionHint { get; }
		string AvailableNodeLabel { get; }
		string AvailableNodeDragHint { get; }
		float ApplicationTextScale { get; }
	}

	internal interface IMessagePipe
	{
		/// <summary>
		/// The same span rule applies: buffer and message cannot outlive the call, so keep a copy
		/// if the bytes are needed later.
		/// </summary>
		int GetMessage(Span<byte> buffer, CancellationToken cancellationToken);
		void PutMessage(ReadOnlySpan<byte> message);
		void Connect();
		void WaitForConnection();
	}
}
