/*
 * A state block whose colour follows its state name: when that name differs from the automatic
 * state name, it uses the named-state colour; otherwise it keeps the base colour.
 */
using System.Drawing;
using System.Reflection;
using App.Interop;
using GalteZa;
using Timeline;

namespace App.Experimentation;

internal class NamedStateBlock : StateBlock
{
	public NamedStateBlock(IResourceStateRecord record, IModelResults modelResults)
		: base(record, modelResults)
	{
	}

	[Obfuscation(Exclude = true)]
	public override Color Color
	{
		get
		{
			if (GetRecord().StateName == GetRecord().AutoStateName)
			{
				return base.Color;
			}
			return StateColors.StateColor(GetRecord().StateName);
		}
	}
}
