/*
 * Gathers platform factories and settings: the main window handle, rendering root, timers, config
 * lookup, startup path, and creators for chart look collections, gauges, plots, pie charts and
 * status charts. Each factory is a delegate property, so reading it builds nothing; objects are
 * created only when the returned delegate is invoked.
 */
using AutoCompleteUi;
using OgreBindingInterfaces;
using System;
using App.ModelHelper;
using App.ChartHosting;

namespace App
{
    internal interface IPlatformServices
    {
        Func<nint> MainWindowHandleFunc { get; }
        /// <summary>
        /// Takes a string, a post callback and the render API, and returns the Ogre root.
        /// </summary>
        Func<string, IPostCallback, RenderApi, IOgreRoot> CreateRootFunc { get; }
        Func<ITimer> CreateTimerFunc { get; }

        string GetConfigSetting(string key);
        string StartupPath { get; }

        Func<ILookCollection> CreateBarLookProvider { get; }
        Func<ILookCollection> CreateCircleGaugeLookProvider { get; }
        Func<ILookCollection> CreateLinearGaugeLookProvider { get; }

        Func<ILookCollection> CreatePieLookProvider { get; }

        Func<ILookCollection> CreatePlotLookProvider { get; }

        Func<ChartHostFactory, IChartAxis> CreateCircularGaugeProviderFunc { get; }
        Func<ChartHostFactory, IOrientable> CreateLinearGaugeProviderFunc { get; }

        Func<ITimeRangeSettings, IChartControl> CreateCorePlotFunc { get; }
        Func<Action, IPieChart> CreatePieSourceFunc { get; }
        Func<Action, IStatusChart> CreateChartSourceFunc { get; }
    }
}
