/*
 * A disposable named overlay that holds 2D elements and can be shown, hidden, scrolled and
 * rotated.
 */
using System;
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreOverlay : IDisposable
{
    string Name { get; }
    void Add2D(IOgreOverlayElement element);
    void Remove2D(IOgreOverlayElement element);
    void Show();
    void Hide();
    void SetScroll(double x, double y);
    void SetRotate(Radian r);
}
