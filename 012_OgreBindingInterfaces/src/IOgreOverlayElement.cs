/*
 * A disposable named overlay element with string parameters, material, colour and caption. It has
 * enabled and shown states, children found or removed by name, readable left and top, and setters
 * for position and size.
 */
using System;
using AldaLix;

namespace OgreBindingInterfaces;

/// <summary>
/// Pixels is the only metrics mode offered.
/// </summary>
public enum OverlayMetricsMode { Pixels }

public interface IOgreOverlayElement : IDisposable
{
    string Name { get; }
    void SetParameter(string param, string value);
    string MaterialName { set; }
    ColourValue Color { set; }
    OverlayMetricsMode MetricsMode { set; }
    void SetEnabled(bool bEnabled);
    void Show();
    void Hide();
    string Caption { set; }
    bool IsEnabled { get; }
    void AddChild(IOgreOverlayElement element);
    void RemoveChild(string name);
    IOgreOverlayElement GetChild(string name);
    double Left { get; }
    double Top { get; }
    double Width { set; }
    double Height { set; }
    void SetPosition(double x, double y);
    void SetDimensions(double w, double h);
}
