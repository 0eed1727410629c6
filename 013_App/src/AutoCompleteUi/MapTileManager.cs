/*
 * Keeps one scene layer per requested map tile and supplies tile images through a shared cache.
 * UpdateTiles compares the requested keys with the current layers, releasing unwanted layers and
 * building a ViewportMapLayer, given this manager and its request, for each new key. LoadTileAsync
 * answers from the cache or the getData delegate. The layers dictionary is guarded by syncRoot,
 * and ClearTiles and Dispose empty it and the cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using App.ChartHosting;
using Csv;
using Engine;
using OgreBindingInterfaces;
using Presentation;
using Resources;
using AldaLix;

namespace AutoCompleteUi;

internal class MapTileManager : IDisposable
{
	private const int TileSize = 128;

	private readonly SceneDisplay sceneDisplay;

	private readonly IOgreSceneManager sceneManager;

	private readonly Dictionary<TileKey, ViewportMapLayer> layers;

	private readonly Func<TileRequest, CancellationToken, Task<TileImage>> getData;

	private readonly LruCache<TileKey, TileImage> cache;

	private readonly object syncRoot;

	private readonly object placeholderTexture;

	public MapTileManager(SceneDisplay sceneDisplay, IOgreSceneManager sceneManager, Func<TileRequest, CancellationToken, Task<TileImage>> getData)
	{
		this.sceneDisplay = sceneDisplay;
		this.sceneManager = sceneManager;
		this.layers = new Dictionary<TileKey, ViewportMapLayer>();
		this.syncRoot = new object();
		this.getData = getData;
		// Images stay reusable across LoadTileAsync calls until ClearTiles empties the cache; 200
		// is passed as the cache's size argument.
		this.cache = new LruCache<TileKey, TileImage>(200);
		// The placeholder is built only on Windows and only when no texture of this name exists
		// yet; otherwise placeholderTexture stays null and Dispose removes nothing.
		if (!sceneDisplay.GetEngine().k().Exists(this.TextureName) && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			Bitmap bitmap = new Bitmap(TileSize, TileSize, PixelFormat.Format32bppPArgb);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.FillRectangle(System.Drawing.Brushes.Gray, new Rectangle(0, 0, TileSize, TileSize));
				graphics.DrawString(TileResources.MapLoadingTileContent, SystemFonts.DialogFont, System.Drawing.Brushes.Black, new RectangleF(0f, 0f, 128f, 128f), new StringFormat
				{
					Alignment = StringAlignment.Center,
					LineAlignment = StringAlignment.Center
				});
				this.placeholderTexture = sceneDisplay.GetEngine().k().CreateTexture(this.TextureName, 1, ImageAsset.FromBitmap(bitmap));
			}
		}
	}

	internal string TextureName
	{
		get { return "ViewportMapTileManager::Texture"; }
	}

	public void UpdateTiles(TileRequest[] requests, IProjection projection)
	{
		lock (this.syncRoot)
		{
			HashSet<TileKey> hashSet = new HashSet<TileKey>(requests.Select((TileRequest request) => request.Key));
			HashSet<TileKey> hashSet2 = new HashSet<TileKey>(this.layers.Keys.ToArray());
			// Keys that have a layer but are missing from the new requests: with layers {A,B} and
			// requests {B,C}, only A is released here.
			TileKey[] array = hashSet2.Except(hashSet).ToArray();
			foreach (TileKey key in array)
			{
				ViewportMapLayer item = this.layers[key];
				this.layers.Remove(key);
				item.Release();
			}
			// hashSet2 was captured before the removals, so only keys that had no layer remain; in
			// the example only C goes on to be built.
			requests = requests.Where((TileRequest request) => !hashSet2.Contains(request.Key)).ToArray();
		}
		// Each layer is built and added to the dictionary under syncRoot, skipping keys that
		// already have a layer.
		TileRequest[] array2 = requests;
		foreach (TileRequest request in array2)
		{
			lock (this.syncRoot)
			{
				// The lock is dropped between requests, so another caller may have added this key
				// meanwhile; a key repeated within requests is also skipped here.
				if (this.layers.ContainsKey(request.Key))
				{
					continue;
				}
				Vector3 vector = projection.GeographicToWorld(request.MinPoint);
				Vector3 vector2 = projection.GeographicToWorld(request.MaxPoint);
				// The world y coordinate is discarded, and the layer receives its corners as (x,
				// z) pairs.
				ViewportMapLayer value = new ViewportMapLayer(this.sceneDisplay, this.sceneManager, new Vector2(vector.x, vector.z), new Vector2(vector2.x, vector2.z), this, request);
				this.layers[request.Key] = value;
			}
		}
		this.sceneDisplay.RaiseFrame();
	}

	internal async Task<(TileRequest, TileImage)> LoadTileAsync(TileRequest request, CancellationToken token)
	{
		try
		{
			TileImage val;
			// A cached image is returned even if the token is already cancelled.
			if (this.cache.TryGetValue(request.Key, out val))
			{
				return (request, val);
			}
			if (token.IsCancellationRequested)
			{
				return (request, null);
			}
			val = await this.getData(request, token).ConfigureAwait(continueOnCapturedContext: false);
			// Cancelled or null results are not stored, so a later call fetches that tile again.
			if (token.IsCancellationRequested || val == null)
			{
				return (request, null);
			}
			this.cache.Set(request.Key, val);
			return (request, val);
		}
		catch
		{
			// Any exception, including a cancellation thrown by getData, becomes a null image
			// instead of propagating to the caller.
			return (request, null);
		}
	}

	public void ClearTiles()
	{
		lock (this.syncRoot)
		{
			foreach (KeyValuePair<TileKey, ViewportMapLayer> item in this.layers)
			{
				item.Value.Release();
			}
			this.layers.Clear();
		}
		// The cache is cleared outside the lock, because syncRoot guards only the layers
		// dictionary.
		this.cache.Clear();
	}

	public void Dispose()
	{
		this.ClearTiles();
		if (this.placeholderTexture != null)
		{
			this.sceneDisplay.GetEngine().k().RemoveTexture(this.placeholderTexture);
		}
	}
}
