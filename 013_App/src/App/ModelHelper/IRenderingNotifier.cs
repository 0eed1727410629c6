/*
 * Raises a plain EventHandler event when an object is rendering in the camera.
 */
using System;
namespace App.ModelHelper
{
	internal interface IRenderingNotifier 
	{
		event EventHandler ObjectRenderingInCamera;
	}
}
