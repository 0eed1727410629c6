/*
 * Draws one map tile as a textured quad on the ground plane and swaps in the real image once it
 * loads. The constructor asks MapTileManager for the tile. If the load finishes synchronously, the
 * texture is used at full opacity; otherwise the manager's shared texture is shown at 0.25 alpha
 * while ApplyTileAsync awaits the load and rebuilds the material and quad. Release tears
 * everything down and cancels the pending load, and ApplyTileAsync checks the released flag after
 * its await so a late result is discarded. A static counter gives each engine resource its own
 * name.
 */
using System.Threading.Tasks;
namespace AutoCompleteUi;

internal class ViewportMapLayer {

    private readonly App.ChartHosting.SceneDisplay display;
    private readonly OgreBindingInterfaces.IOgreSceneManager scene_manager;

    private object? texture_handle;
    private string? material_name;
    private OgreBindingInterfaces.IOgreManualObject? manual_object;
    private readonly OgreBindingInterfaces.IOgreSceneNode scene_node;
    /// <summary>
    /// Set once by Release; it makes repeat calls return at once and stops ApplyTileAsync from
    /// rebuilding a released layer.
    /// </summary>
    private bool released;

    /// <summary>
    /// Ground-plane corners; in CreateQuad, x maps to world x and y maps to world z.
    /// </summary>
    private readonly AldaLix.Vector2 corner_ll;
    private readonly AldaLix.Vector2 corner_ru;
    private readonly MapTileManager tile_manager;

    /// <summary>
    /// Shared by all layers and advanced for every texture, material, node and manual object name,
    /// so names differ between layers.
    /// </summary>
    private static int next_id = 1;

    private readonly TileRequest tile_request;
    private readonly Task<(TileRequest, Csv.TileImage?)> tile_load;
    private readonly System.Threading.CancellationTokenSource load_cancel = new();

    public ViewportMapLayer(
        App.ChartHosting.SceneDisplay scene_display,
        OgreBindingInterfaces.IOgreSceneManager scene_manager,
        AldaLix.Vector2 corner_ll,
        AldaLix.Vector2 corner_ru,
        MapTileManager tile_cache,
        TileRequest key
    ) {
        this.display = scene_display;
        this.scene_manager = scene_manager;
        this.corner_ll = corner_ll;
        this.corner_ru = corner_ru;
        this.tile_manager = tile_cache;
        this.tile_request = key;

        Csv.TileImage? cached_texture = null;

        this.tile_load = this.tile_manager.LoadTileAsync(key, this.load_cancel.Token);

        // A load that completes synchronously, such as a cache hit, is read right away without
        // blocking.
        if (this.tile_load.IsCompleted) {
            var result = this.tile_load.Result;
            cached_texture = result.Item2;
        }

        var texture_unit_id = string.Empty;
        // Placeholder opacity, raised to 1 when a real texture is available.
        var alpha = 0.25;
        if (cached_texture is not null) {
            texture_unit_id = $"ViewportMap::{next_id++}::DynTex";
            this.texture_handle = scene_display.GetEngine().GetTextureManager().CreateTexture(texture_unit_id, 1, Presentation.ImageAsset.FromSource(cached_texture));
            alpha = 1;
        }
        else {
            texture_unit_id = this.tile_manager.TextureName;
        }

        // Each layer clones the unlit material so it can set its own texture without changing
        // other layers.
        this.material_name = $"ViewportMap::{next_id++}::Mat";
        scene_display.GetEngine().GetMaterialManager().CreateClone(this.material_name, App.MaterialNames.UnlitTextureMaterial);
        scene_display.GetEngine().GetMaterialManager().ModifyTexture(this.material_name, texture_unit_id);

        this.manual_object = CreateQuad(this.material_name, this.corner_ll, this.corner_ru, alpha);

        var render_frame_node = this.scene_manager.RootSceneNode;
        this.scene_node = render_frame_node.CreateChildSceneNode($"ViewportGrid::{next_id++}::Node");
        // A small downward offset places the tiles just below y=0.
        this.scene_node.Position = new(0, -0.05, 0);
        this.scene_node.AttachObject(this.manual_object);

        if (cached_texture is null) {
            // Not awaited: the placeholder stays visible until the load finishes, and failures are
            // swallowed inside ApplyTileAsync.
            this.ApplyTileAsync();
        }
    }


    private async Task ApplyTileAsync() {
        try {
            var (_tile_key, cached_texture) = await this.tile_load;
            // The layer may have been released during the await, and Release has already destroyed
            // its scene objects, so the method stops here.
            if (this.load_cancel.IsCancellationRequested || this.released || cached_texture is null) {
                return;
            }

            // The placeholder quad and material are discarded and rebuilt because the quad is
            // bound to the old material.
            if (this.manual_object is not null) {
                this.scene_node.DetachObject(this.manual_object);
                this.scene_manager.DestroyManualObject(this.manual_object);
            }

            this.display.GetEngine().GetMaterialManager().RemoveMaterial(this.material_name!);

            var texture = cached_texture;

            var texture_unit_id = $"ViewportMap::{next_id++}::DynTex";
            this.texture_handle = this.display.GetEngine().GetTextureManager().CreateTexture(texture_unit_id, 1, Presentation.ImageAsset.FromSource(texture));

            this.material_name = $"ViewportMap::{next_id++}::Mat";
            this.display.GetEngine().GetMaterialManager().CreateClone(this.material_name, App.MaterialNames.UnlitTextureMaterial);
            this.display.GetEngine().GetMaterialManager().ModifyTexture(this.material_name!, texture_unit_id);

            this.manual_object = this.CreateQuad(this.material_name, this.corner_ll, this.corner_ru, 1);
            this.scene_node.AttachObject(this.manual_object);

            this.display.RaiseFrame(); // Force redraw
        }
        catch { }
    }

    /// <summary>
    /// Vertices go ll, (ll.x, ru.y), ru, (ru.x, ll.y) with UVs (0,0), (0,1), (1,1), (1,0);
    /// triangles 0-1-2 and 0-2-3 cover the rectangle, and vertex colour alpha carries the opacity.
    /// </summary>
    private OgreBindingInterfaces.IOgreManualObject CreateQuad(string material_name, AldaLix.Vector2 corner_ll, AldaLix.Vector2 corner_ru, double alpha) {
        var scene_mgr = this.scene_manager;

        var node = scene_mgr.CreateManualObject($"ViewportMap::{next_id++}::Manual");
        node.Begin(material_name);

        node.Position(new AldaLix.Vector3(corner_ll.x, 0, corner_ll.y));
        node.TextureCoord(0, 0);
        node.Colour(new AldaLix.ColourValue(1, 1, 1, alpha));

        node.Position(new AldaLix.Vector3(corner_ll.x, 0, corner_ru.y));
        node.TextureCoord(0, 1);
        node.Colour(new AldaLix.ColourValue(1, 1, 1, alpha));

        node.Position(new AldaLix.Vector3(corner_ru.x, 0, corner_ru.y));
        node.TextureCoord(1, 1);
        node.Colour(new AldaLix.ColourValue(1, 1, 1, alpha));

        node.Position(new AldaLix.Vector3(corner_ru.x, 0, corner_ll.y));
        node.TextureCoord(1, 0);
        node.Colour(new AldaLix.ColourValue(1, 1, 1, alpha));

        node.Triangle(0, 1, 2);
        node.Triangle(0, 2, 3);

        node.End();

        // Drawn in the queue just before world geometry group 1.
        node.RenderQueueGroup = (byte)(this.display.GetEngine().GetRenderQueues().RENDER_QUEUE_WORLD_GEOMETRY_1 - 1);
        node.Dynamic = true;
        // Query flags of 0 keep the quad out of scene queries.
        node.QueryFlags = 0;
        node.Visible = true;
        node.CastShadows = false;
        node.VisibilityFlags = 128;

        return node;
    }

    /// <summary>
    /// A second call returns immediately. The load is cancelled first so ApplyTileAsync does not
    /// rebuild; then the quad, node, material and any created texture are detached and destroyed.
    /// </summary>
    public void Release() {
        if (this.released) { return; }
        this.released = true;

        this.load_cancel.Cancel();
        this.load_cancel.Dispose();

        if (this.manual_object is not null) {
            this.scene_node.DetachObject(this.manual_object);
            this.scene_manager.DestroyManualObject(this.manual_object);
        }

        this.scene_manager.RootSceneNode.RemoveChild(this.scene_node);
        this.scene_manager.DestroySceneNode(this.scene_node.Name);

        this.display.GetEngine().GetMaterialManager().RemoveMaterial(this.material_name!);

        if (this.texture_handle is not null) {
            this.display.GetEngine().GetTextureManager().RemoveTexture(this.texture_handle);
        }

        this.texture_handle = null;
    }

}
