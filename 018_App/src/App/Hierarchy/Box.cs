/*
 * Models a box whose length, width and height are parameters 0, 1 and 2 of its parameterized base,
 * with typed getters and setters over those slots. Every parameter assignment passes through the
 * overridden AssignParameterInitialValue, which captures the prior size and notifies the owner's
 * shape observer when the base accepts the value. Volume, Size and the summary string all read the
 * current parameter values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using System.Runtime.CompilerServices;
using Dorvetec;
using Dorvetec.Packaging;
using Statistics;
using ParameterGrid;
using App.Processing;
using App.Sessions;
using ExpressionBindings;
using Evaluation;

namespace App.Hierarchy
{
    public class Box : ParameterizedShape

    {
        #region Generated custom properties
        public Box(ShapeHost host, ShapeSettings settings)
            : base(host, settings)
        {
        }

        public override ShapeRunSpace CreateStateRunSpace(RunContext context)
        {
            return new ShapeStateRunSpace(this, context);
        }

        [SpecialName]
        public double Length()
        {
            return GetParameterValue(0);
        }
        [SpecialName]
        public void SetLength(double v)
        {
            AssignParameterInitialValue(0, v);
        }
        [SpecialName]
        public double Width()
        {
            return GetParameterValue(1);
        }
        [SpecialName]
        public void SetWidth(double v)
        {
            AssignParameterInitialValue(1, v);
        }
        [SpecialName]
        public double Height()
        {
            return GetParameterValue(2);
        }
        [SpecialName]
        public void SetHeight(double v)
        {
            AssignParameterInitialValue(2, v);
        }
        public override bool AssignParameterInitialValue(int nParameterIndex, double value)
        {
            // The size is read before the base call so the observer gets the dimensions as they
            // were before this change.
            Dimensions size = Size();
            // The observer is told only when the base reports success; a false result sends no
            // notification.
            if (base.AssignParameterInitialValue(nParameterIndex, value))
            {
                NotifySizeChanged(size);
                return true;
            }
            return false;
        }

        protected override void OnValueChanged()
        {
            // A general value change has no known prior size, so Dimensions.Empty is passed
            // instead.
            NotifySizeChanged(Dimensions.Empty);
            base.OnValueChanged();
        }

        protected void NotifySizeChanged(Dimensions previousSize)
        {
            (Owner?.Observer as ShapeObserver)?.OnSizeChanged(this, previousSize);
        }
        #endregion

        [SpecialName]
        public double Volume()
        {
            // For example, length 2, width 3 and height 4 give 24.
            return Length() * Width() * Height();
        }
        [SpecialName]
        public Dimensions Size()
        {
            return new Dimensions(Length(), Width(), Height());
        }
        public void SetSize(double length, double width, double height)
        {
            // Each setter notifies on its own, so SetSize can notify up to three times, each
            // carrying the size before that step.
            SetLength(length);
            SetWidth(width);
            SetHeight(height);
        }
        /// <summary>
        /// A summary string to show in the Object Browser
        /// </summary>
        protected override string SummaryValue
        {
            get
            {
                List<string> summaryParameters = new List<string>();
                for (int nParameterIndex = 0; nParameterIndex < ParameterValues.Length; nParameterIndex++)
                {
                    if (ShowShouldParameterInGridItemProperties(nParameterIndex))
                    {
                        // "0.###" keeps at most three decimals, so 1.23456 shows as "1.235" and a
                        // full summary reads like "2 x 3 x 4".
                        summaryParameters.Add(ParameterValues[nParameterIndex].ToString("0.###"));
                    }
                }
                return String.Join(" x ", summaryParameters.ToArray());
            }
        }

        /// <summary>
        /// Reflect this value in the Property Grid
        /// </summary>
        protected override bool ShowShouldParameterInGridItemProperties(int nParameterIndex)
        {
            // The length is always listed in the grid and summary; other indices follow the base
            // rule.
            if (nParameterIndex == 0)
            {
                return true;
            }
            else
            {
                return base.ShowShouldParameterInGridItemProperties(nParameterIndex);
            }
        }
    }

}
