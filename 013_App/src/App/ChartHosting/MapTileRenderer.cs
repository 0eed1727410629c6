/*
 * Chooses, downloads and displays map tiles for a 3D viewport. Before each render,
 * PreViewportUpdate turns the camera's visible ground rectangle into a tile zoom and tile range.
 * It sorts those tiles nearest the view centre first and passes them to MapTileManager. The
 * manager fetches tiles through LoadTileAsync, which fills a URL template and posts a request to
 * an unbounded channel read by eight background workers that share one HttpClient; each request's
 * completion source returns the decoded texture or null. UpdateProjection must be called before
 * anything is drawn, and SetupMapTiles supplies the URL source; both clear the tiles and force a
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading.Channels;
using App.ModelHelper;
using AutoCompleteUi;
using Csv;
using Engine;
using OgreBindingInterfaces;
using AldaLix;

namespace App.ChartHosting;

/// <summary> An overlay system that renders map tiles onto the viewport grid.
///     Tiles are downloaded asynchronously from a configurable map tile server.
///     Higher-zoom tiles (more detailed imagery) are shown when the
///     viewport is zoomed in; lower-zoom tiles (less detailed, cheaper) are shown when zoomed out. </summary>
internal class MapTileRenderer
    :
    IMapRenderer,
    System.IDisposable
{
    private readonly SceneDisplay scene_display;
    private readonly IOgreSceneManager scene_manager;

    private IProjection? projection = null;
    private AssetReference? map_source;
    /// <summary>
    /// Set by projection or source changes so the next PreViewportUpdate rebuilds the tile set even
    /// if the camera has not moved; cleared after each rebuild.
    /// </summary>
    private bool needs_refresh;

    private readonly MapTileManager tile_manager;

    /// <summary>
    /// Unbounded queue between LoadTileAsync callers and the worker tasks, so writes never wait for
    /// space and every requested tile is queued.
    /// </summary>
    private readonly Channel<TileRequest> request_channel;
    private readonly ChannelReader<TileRequest> request_reader;
    private readonly ChannelWriter<TileRequest> request_writer;
    /// <summary>
    /// Each worker awaits one download before reading the next request, so at most this many
    /// downloads run at once.
    /// </summary>
    private const int worker_count = 8;
    private readonly Task[] workers;

    private readonly System.Threading.CancellationTokenSource worker_stop = new();
    private readonly System.Net.Http.HttpClient http_client = new();
    /// <summary>
    /// Compared each frame so tile selection is skipped while the camera stays still.
    /// </summary>
    private Vector3 last_camera_position = Vector3.ZERO;

    private readonly ViewportAttributionOverlay attribution_overlay;

    private SceneDisplay Display => scene_display;
    private IOgreSceneManager SceneManager => scene_manager;

    public MapTileRenderer(
        SceneDisplay scene_display,
        IOgreSceneManager scene_manager
    ) {
        this.scene_display = scene_display;
        this.scene_manager = scene_manager;

        // LoadTileAsync is handed to the tile manager as its loader; this is how tile fetches
        // reach the download queue.
        tile_manager = new MapTileManager(Display, SceneManager, LoadTileAsync);

        request_channel = Channel.CreateUnbounded<TileRequest>();
        request_reader = request_channel.Reader;
        request_writer = request_channel.Writer;

        // Start N background consumer tasks
        workers = new Task[worker_count];
        // All workers share one reader, HttpClient and stop token, and each loops until
        // worker_stop is cancelled in Dispose.
        for (var _ = 0; _ < worker_count; _++) {
            workers[_] = PumpRequestsAsync(worker_stop.Token, request_reader, http_client);
        }

        attribution_overlay = new ViewportAttributionOverlay(scene_display, scene_manager);
    }

    // --- Background tile fetcher ---

    private static async Task PumpRequestsAsync(System.Threading.CancellationToken stop_token, ChannelReader<TileRequest> reader, System.Net.Http.HttpClient client) {
        // A failed or cancelled read is swallowed and the loop re-checks the stop token, so
        // cancellation in Dispose ends the loop instead of throwing.
        while (!stop_token.IsCancellationRequested) {
            TileRequest item;
            try {
                item = await reader.ReadAsync(stop_token).ConfigureAwait(false);
            }
            catch { continue; }
            await DownloadTileAsync(item, stop_token, client).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Every path completes the request's completion source: with a texture on success, or with
    /// null when the request was already cancelled, when cancellation arrives during the GET, or
    /// when any step throws. This releases the LoadTileAsync call that is waiting on it.
    /// </summary>
    private static async Task DownloadTileAsync(TileRequest queue_item, System.Threading.CancellationToken worker_stop_token, System.Net.Http.HttpClient http_client) {

        try {
            if (queue_item.GetCancellationToken().IsCancellationRequested) {
                queue_item.ResponseSource.SetResult(null);
                return;
            }

            // The linked token aborts the GET if either the caller's token or the worker shutdown
            // fires.
            using var cts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(queue_item.GetCancellationToken(), worker_stop_token);

            var response = await http_client.GetAsync(queue_item.GetUrl(), cts.Token).ConfigureAwait(false);
            if (worker_stop_token.IsCancellationRequested || queue_item.GetCancellationToken().IsCancellationRequested) {
                queue_item.ResponseSource.SetResult(null);
                return;
            }

            // A non-success status throws, and the catch turns that into a null result.
            response.EnsureSuccessStatusCode();

            var image_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var image_stream = await response.Content.ReadAsStreamAsync();

            // The first four bytes are compared with a fixed signature; a match gives the .png
            // hint for decoding, and anything else gives .jpg.
            var texture = await TileImage.FromStreamAsync(image_stream, signature => signature[0] == 0x89 && signature[1] == 0x50 && signature[2] == 0x4E && signature[3] == 0x47 ? ".png" : ".jpg");

            queue_item.ResponseSource.SetResult(texture);
        }
        catch {
            queue_item.ResponseSource?.SetResult(null);
        }

    }

    // --- Viewport callbacks ---

    public void PreViewportUpdate(IOgreViewport viewport) {

        // No tiles can be chosen until UpdateProjection has supplied a projection.
        if (projection == null) { return; }

        // Paired with Hide in PostViewportUpdate, so the attribution is shown only while this
        // viewport renders.
        attribution_overlay.Show();

        var camera = viewport.Camera;
        if (last_camera_position != camera.Position || needs_refresh) {

            var width = (int)viewport.ActualWidth;
            var _height = viewport.ActualHeight;

            var cam_synt = CameraGeometry.ComputeViewBounds(camera);

            last_camera_position = camera.Position;

            // The map-space width of the visible area divided by the viewport's pixel width gives
            // map units per screen pixel, which sets the zoom.
            var uv_coord = projection.WorldToMap(new Vector3(cam_synt.Left, 0, cam_synt.Bottom));
            var uv_span_x = projection.WorldToMap(new Vector3(cam_synt.Right, 0, cam_synt.Top)).x - uv_coord.x;
            var map_pixels_per_viewport_pixel = uv_span_x / width;

            var geo_start = projection.WorldToGeographic(new Vector3(cam_synt.Left, 0, cam_synt.Bottom));
            var geo_end = projection.WorldToGeographic(new Vector3(cam_synt.Right, 0, cam_synt.Top));

            // Each doubling of the ratio lowers zoom by one: a ratio of 0.5972 gives 17, twice
            // that gives 16, and half gives 18. The cast truncates toward zero, so 0.7 (log2 of
            // 0.7/0.5972 is about 0.23) still gives 17. The result is then clamped to 0..18.
            var zoom = 17 - (int)(System.Math.Log10(map_pixels_per_viewport_pixel / 0.5972) / System.Math.Log10(2));
            zoom = System.Math.Min(18, System.Math.Max(0, zoom));

            // If start exceeds end on an axis, the loops below add no tiles for that axis.
            var start_tile = projection.GeographicToTile(geo_start, zoom);
            var end_tile = projection.GeographicToTile(geo_end, zoom);

            var tiles_for_view = new List<global::AutoCompleteUi.TileRequest>();

            // Covers the inclusive tile rectangle; each tile's bounds run from its own corner to
            // the next tile's corner, e.g. tile (3,7) spans TileToGeographic(3,7) to
            // TileToGeographic(4,8).
            for (int _tile_x = (int)start_tile.x; _tile_x <= (int)end_tile.x; _tile_x++) {
                for (int _tile_y = (int)start_tile.y; _tile_y <= (int)end_tile.y; _tile_y++) {
                    tiles_for_view.Add(new global::AutoCompleteUi.TileRequest {
                        Key = new TileKey(
                            _tile_x,
                            _tile_y,
                            zoom
                        ),
                        MinPoint = projection.TileToGeographic(_tile_x, _tile_y, zoom),
                        MaxPoint = projection.TileToGeographic(_tile_x + 1, _tile_y + 1, zoom)
                    });
                }
            }

            // Midpoint of the tile range; the double division keeps halves, so x tiles 2..5 give
            // 3.5.
            var focal = new {
                x = start_tile.x + (((double)end_tile.x - start_tile.x) / 2),
                y = start_tile.y + (((double)end_tile.y - start_tile.y) / 2)
            };

            // Tiles are ordered nearest the centre first before being handed to the tile manager.
            tiles_for_view.Sort((left, right) => DistanceToCenter(left, focal.x, focal.y).CompareTo(DistanceToCenter(right, focal.x, focal.y)));

            tile_manager.UpdateTiles([.. tiles_for_view], projection);

            needs_refresh = false;
        }
    }

    public void PostViewportUpdate(IOgreViewport viewport) {
        attribution_overlay.Hide();
    }

    internal static double DistanceToCenter(global::AutoCompleteUi.TileRequest tile_box, double focal_x, double focal_y) {
        var dx = tile_box.Key.TileX - focal_x;
        var dy = tile_box.Key.TileY - focal_y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Tiles made under the old projection are dropped, and a rebuild is forced on the next frame.
    /// </summary>
    public void UpdateProjection(IProjection new_projection) {
        projection = new_projection;
        needs_refresh = true;
        tile_manager.ClearTiles();
    }

    public void SetupMapTiles(AssetReference source) {
        // A blank source is ignored, and the current source and tiles stay in place.
        if (string.IsNullOrWhiteSpace(source.GetPrimaryText())) {
            return;
        }

        map_source = source;

        attribution_overlay.SetSource(map_source);

        needs_refresh = true;
        tile_manager.ClearTiles();
    }

    /// <summary>
    /// Formats the source template with zoom, x and y as {0}, {1} and {2}, so "tiles/{0}/{1}/{2}"
    /// with zoom 5, x 3, y 7 gives "tiles/5/3/7". It then queues the request and waits for a worker
    /// to complete it. Null means there is no source, or the download failed or was cancelled.
    /// </summary>
    async Task<TileImage?> LoadTileAsync(global::AutoCompleteUi.TileRequest tile, System.Threading.CancellationToken token) {

        if (map_source == null || string.IsNullOrWhiteSpace(map_source.GetPrimaryText())) {
            return null;
        }

        var url_template = map_source.GetPrimaryText();
        var url = string.Format(
            url_template,
            tile.Key.Zoom,
            tile.Key.TileX,
            tile.Key.TileY
        );

        var response_tcs = new TaskCompletionSource<TileImage?>();
        var queue_item = new TileRequest(url, token, response_tcs);

        await request_writer.WriteAsync(queue_item).ConfigureAwait(false);

        return await response_tcs.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// Queue item that carries a URL and the caller's token to a worker, and carries the downloaded
    /// texture back to LoadTileAsync through its completion source.
    /// </summary>
    private readonly struct TileRequest(string url, System.Threading.CancellationToken token, TaskCompletionSource<TileImage?> responseTCS)
    {
        public string GetUrl() { return url; }
        public System.Threading.CancellationToken GetCancellationToken() { return token; }
        public TaskCompletionSource<TileImage?> ResponseSource => responseTCS;
    }

    /// <summary>
    /// The overlay and tile manager are released first, then the workers are told to stop; they are
    /// not awaited.
    /// </summary>
    public void Dispose() {
        attribution_overlay.Dispose();
        tile_manager.Dispose();
        worker_stop.Cancel();
        worker_stop.Dispose();
    }
}
