/*
 * Keeps the list of viewports together with the sky systems and floor planes that must appear in
 * each of them. Adding a viewport attaches every existing sky system and floor to it, and creating
 * a sky system or floor attaches it to every existing viewport; removal undoes both sides.
 * FloorPlane is a flat unlit quad just below height zero. Before each viewport update it takes on
 * the display's background colour, resizes itself to the camera's view bounds and moves under
 * their centre. QueryFactory, created lazily through the property of that name, turns sky settings
 * into a sky box or into a sky system obtained from this manager.
 */
using System.Collections.Generic;
using App.ChartHosting;
using App.ModelHelper;
using AldaLix;

namespace App
{
	internal class ViewportManager
	{
		private SceneDisplay m_display;
		private List<OgreBindingInterfaces.IOgreViewport> m_viewports = new List<OgreBindingInterfaces.IOgreViewport>();
		private ISky m_sky;
		/// <summary>
		/// Sky systems and floors are kept here so that viewports added later can be attached to
		/// them.
		/// </summary>
		private List<OgreBindingInterfaces.IOgreCaelumSystem> m_caelumSystems = new List<OgreBindingInterfaces.IOgreCaelumSystem>();
		private List<FloorPlane> m_floors = new List<FloorPlane>();
		public ViewportManager(SceneDisplay u)
		{
			m_display = u;
		}
		public void AddViewport( OgreBindingInterfaces.IOgreViewport pViewport )
		{
			this.m_viewports.Add( pViewport );
			// Without these two calls, a viewport added after the sky systems and floors would
			// show none of them.
			this.m_caelumSystems.ForEach( cs => AttachCaelum(cs,pViewport) );
			this.m_floors.ForEach( fp => AttachFloor(fp,pViewport) );
		}
		public void RemoveViewport( OgreBindingInterfaces.IOgreViewport pViewport )
		{
			// Each item is detached before the viewport leaves the list, so no sky system or floor
			// keeps a hold on a removed viewport.
			this.m_caelumSystems.ForEach( cs => DetachCaelum(cs,pViewport) );
			this.m_floors.ForEach( fp => DetachFloor(fp,pViewport) );
			this.m_viewports.Remove( pViewport );
		}
		public void ApplyBackground()
		{
			foreach( var vp in m_viewports ) {
				vp.BackgroundColor = m_display.GetBackgroundColour();
			}
		}
		/// <summary>
		/// The new system is registered before it is attached, so viewports added later also get
		/// it. The caller should hand it back to RemoveCaelumSystem, which detaches it and disposes
		/// it.
		/// </summary>
		internal OgreBindingInterfaces.IOgreCaelumSystem CreateCaelumSystem2()
		{
			var cs = m_display.GetSceneManager().CreateCaelumSystem();
			cs.RotateCameraNode( Vector3.UNIT_Y, new Radian(new Degree( 90.0 )) );
			cs.EnsureSingleLightSource = true;
			cs.EnsureSingleShadowSource = true;
			this.m_caelumSystems.Add(cs);
			foreach( var vp in m_viewports )
				AttachCaelum(cs,vp);
			return cs;
		}
		private void AttachCaelum(OgreBindingInterfaces.IOgreCaelumSystem cs,OgreBindingInterfaces.IOgreViewport vp)
		{
			cs.AttachViewport(vp);
		}
		private void DetachCaelum(OgreBindingInterfaces.IOgreCaelumSystem cs,OgreBindingInterfaces.IOgreViewport vp)
		{
			cs.DetachViewport(vp);
		}
		internal void RemoveCaelumSystem( OgreBindingInterfaces.IOgreCaelumSystem cs )
		{
			this.m_caelumSystems.Remove(cs);
			foreach( var vp in m_viewports )
				DetachCaelum(cs,vp);
			cs.Dispose();
		}
		internal FloorPlane CreateFloor()
		{
			var fl = new FloorPlane(m_display.GetSceneManager(),m_display);
			this.m_floors.Add(fl);
			// When at least one viewport exists, AttachViewport below overwrites this white with
			// the background colour.
			fl.Colour = ColourValue.White;
			foreach( var vp in m_viewports )
				AttachFloor(fl,vp);
			return fl;
		}
		private void AttachFloor(FloorPlane fl, OgreBindingInterfaces.IOgreViewport vp)
		{
			fl.AttachViewport(vp);
		}
		private void DetachFloor(FloorPlane fl, OgreBindingInterfaces.IOgreViewport vp)
		{
			fl.DetachViewport(vp);
		}
		internal void RemoveFloor(FloorPlane fl)
		{
			this.m_floors.Remove(fl);
			foreach( var vp in m_viewports )
				DetachFloor(fl,vp);
			fl.Dispose();
		}
		/// <summary>
		/// Built on first read; later reads return the same instance.
		/// </summary>
		public ISky QueryFactory
		{
			get
			{
				if( m_sky == null )
					m_sky = new ChartHosting.QueryFactory(m_display,this);
				return m_sky;
			}
		}
		
		internal class FloorPlane : System.IDisposable
		{
			private SceneDisplay m_display;
			private OgreBindingInterfaces.IOgreSceneNode m_node;
			private OgreBindingInterfaces.IOgreSceneManager m_sceneManager;
			private string m_materialName;
			private OgreBindingInterfaces.IOgreManualObject m_manual;
			private static int s_nextId;

			/// <summary>
			/// These starting half extents of 500 are replaced by the camera's view bounds on the
			/// first pre-update.
			/// </summary>
			private double m_halfWidth = 500.0;
			private double m_halfDepth = 500.0;
			private const double FloorHeight = -0.06;
			private AldaLix.ColourValue m_colour;
			private List<OgreBindingInterfaces.IOgreViewport> m_viewports = new List<OgreBindingInterfaces.IOgreViewport>();
			public FloorPlane( OgreBindingInterfaces.IOgreSceneManager m, SceneDisplay u )
			{
				m_sceneManager = m;
				m_display = u;
				// The static counter gives each floor a unique object name and, through
				// m_materialName, its own material clone, for example "FloorManual::0" for the
				// first floor.
				var name = "FloorManual::"+s_nextId++;
				m_manual = m_sceneManager.CreateManualObject(name);
				// The render queue sits two below world geometry 1, and the material writes no
				// depth, so the floor does not hide geometry drawn after it.
				m_manual.RenderQueueGroup = (byte)(m_display.GetEngine().GetRenderQueueIds().RENDER_QUEUE_WORLD_GEOMETRY_1 - 2);
				m_manual.Dynamic = true;
				m_manual.QueryFlags = 0;
				m_manual.VisibilityFlags = 1;
				m_manual.CastShadows = false;
				var root = MaterialNames.ConstantColorUnlitMaterial;
				m_materialName = root + "::" + name;
				m_display.GetEngine().GetMaterialManager().CreateClone(m_materialName,root);
				m_display.GetEngine().GetMaterialManager().ModifyNoShadowAndNoDepthWrite( m_materialName );
				m_manual.Begin( m_materialName );
				BuildQuad(m_manual);
				m_manual.End();
				m_node = m_sceneManager.RootSceneNode.CreateChildSceneNode();
				m_node.AttachObject(m_manual);
				m_node.Position = new Vector3(0,FloorHeight,0);
			}
			/// <summary>
			/// Writes four corners at plus and minus the half extents and two triangles, (0,1,2)
			/// and (0,2,3). Texture coordinates run from 0 to twice each half extent, so with 500
			/// they reach 1000. The caller must wrap this call in Begin or BeginUpdate and End.
			/// </summary>
			private void BuildQuad( OgreBindingInterfaces.IOgreManualObject m )
			{
				m.Position(-m_halfWidth,0.0,-m_halfDepth);
				m.Normal(Vector3.UNIT_Y);
				m.TextureCoord(0.0,0.0);
				m.Position(-m_halfWidth,0.0, m_halfDepth);
				m.Normal(Vector3.UNIT_Y);
				m.TextureCoord(0.0,m_halfDepth*2);
				m.Position( m_halfWidth,0.0, m_halfDepth);
				m.Normal(Vector3.UNIT_Y);
				m.TextureCoord(m_halfWidth*2,m_halfDepth*2);
				m.Position( m_halfWidth,0.0,-m_halfDepth);
				m.Normal(Vector3.UNIT_Y);
				m.TextureCoord(m_halfWidth*2,0.0);
				m.Triangle(0,1,2);
				m.Triangle(0,2,3);
			}
			public void AttachViewport( OgreBindingInterfaces.IOgreViewport vp )
			{
				this.m_viewports.Add(vp);
				vp.PreViewportUpdate += OnPreViewportUpdate;
				this.Colour = m_display.GetBackgroundColour();
			}
			public void DetachViewport( OgreBindingInterfaces.IOgreViewport vp )
			{
				this.m_viewports.Remove(vp);
				vp.PreViewportUpdate -= OnPreViewportUpdate;
			}
			/// <summary>
			/// Runs before every update of each attached viewport, so the floor follows whichever
			/// camera is about to render.
			/// </summary>
			private void OnPreViewportUpdate( OgreBindingInterfaces.IOgreViewport pViewport )
			{
				AldaLix.ColourValue bc = m_display.GetBackgroundColour();
				if( bc != this.m_colour )
				{
					m_colour = bc;
					ApplyColour(m_colour);
				}
				Vector3 position = pViewport.Camera.Position;
				CameraGeometry.ViewBounds b = CameraGeometry.ComputeViewBounds(pViewport.Camera);
				// The quad is rebuilt only when the extents change. For example, view bounds of
				// 200 by 100 give half extents of 100 and 50.
				if( (b.Width)/2.0 != m_halfWidth || (b.Height)/2.0 != m_halfDepth)
				{
					m_halfWidth = (b.Width)/2.0;
					m_halfDepth = (b.Height)/2.0;
					m_manual.BeginUpdate(0);
					BuildQuad(m_manual);
					m_manual.End();
				}
				Vector3 vector = b.Center;
				// Only x and z follow the view centre; the height stays fixed at FloorHeight.
				vector.y = FloorHeight;
				m_node.Position = vector;
			}
			public AldaLix.ColourValue Colour
			{
				get { return m_colour; }
				set
				{
					m_colour = value;
					ApplyColour(m_colour);
				}
			}
			private void ApplyColour( AldaLix.ColourValue c )
			{
				m_display.GetEngine().GetMaterialManager().ModifyColor(m_materialName,c);
			}
			public void Dispose()
			{
				if(m_manual != null) {
					m_sceneManager.DestroyManualObject(m_manual);
					m_manual = null;
				}
				m_sceneManager = null;
				if(this.m_viewports.Count > 0)
					DetachViewport(this.m_viewports[0]);
			}
		}
	}
}

namespace App.ChartHosting
{
	using System;
	using AldaLix;
	using App.ModelHelper;

	/// <summary>
	/// The sky of a scene, over its viewport manager: a static sky is a sky box of the material set
	/// (SetMaterial); a dynamic sky is a sky system the manager attaches to every viewport, kept at
	/// the cloud cover, day and night cycle, observer location and time set; no sky shows neither.
	/// </summary>
	internal sealed class QueryFactory : ISky
	{
		/// <summary>The sky box distance: the rendering engine's own default for sky boxes.</summary>
		private const double SkyBoxDistance = 5000.0;

		private readonly SceneDisplay display;

		private readonly ViewportManager manager;

		/// <summary>
		/// With None, Apply turns the sky box off and removes any sky system.
		/// </summary>
		private EvlaRex.SkyType type = EvlaRex.SkyType.None;

		private IMaterial material;

		private OgreBindingInterfaces.IOgreCaelumSystem caelum;

		/// <summary>
		/// These values are stored even when no sky system exists, so that Apply can push them into
		/// one when it is created.
		/// </summary>
		private double cloudCover;

		private bool dayNightCycle;

		/// <summary>
		/// The observer position is applied only when both latitude and longitude have been set.
		/// </summary>
		private double? latitude;

		private double? longitude;

		private DateTime? time;

		public QueryFactory(SceneDisplay display, ViewportManager manager)
		{
			this.display = display;
			this.manager = manager;
		}

		public EvlaRex.SkyType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
				Apply();
			}
		}

		public void SetMaterial(IMaterial mat)
		{
			material = mat;
			Apply();
		}

		/// <summary>The sky's date and time: the date of <paramref name="time"/> and <paramref name="deltaSeconds"/> seconds into that day.</summary>
		public void SetTime(DateTime time, double deltaSeconds)
		{
			// Only the date of the given time is kept. For example, deltaSeconds of 3660 gives
			// 01:01:00 on that date.
			this.time = time.Date.AddSeconds(deltaSeconds);
			ApplyTime();
		}

		public double CloudCover
		{
			get
			{
				return cloudCover;
			}
			set
			{
				cloudCover = value;
				// Without a sky system, the value is only stored here.
				caelum?.SetCloudLayerCover(0, cloudCover);
			}
		}

		public bool DayNightCycle
		{
			get
			{
				return dayNightCycle;
			}
			set
			{
				dayNightCycle = value;
				ApplyCycle();
			}
		}

		public void SetLocation(double latitude, double longitude)
		{
			this.latitude = latitude;
			this.longitude = longitude;
			caelum?.SetObserverPosition(new Degree(latitude), new Degree(longitude));
		}

		/// <summary>Shows the sky of the current type: the sky box for a static sky, the sky system for a dynamic one.</summary>
		private void Apply()
		{
			// StaticNoFloor is treated the same as Static here. A static type without a material
			// shows no sky box.
			bool staticSky = (type == EvlaRex.SkyType.Static || type == EvlaRex.SkyType.StaticNoFloor) && material != null;
			display.GetSceneManager().SetSkyBox(staticSky, staticSky ? material.Name : null, SkyBoxDistance);

			if (type == EvlaRex.SkyType.Dynamic)
			{
				// The system is created only once, so setting Dynamic again keeps the existing
				// system and its state.
				if (caelum == null)
				{
					caelum = manager.CreateCaelumSystem2();
					caelum.SetCloudLayerCover(0, cloudCover);
					if (latitude.HasValue && longitude.HasValue)
					{
						caelum.SetObserverPosition(new Degree(latitude.Value), new Degree(longitude.Value));
					}
					// ApplyCycle and ApplyTime can run here only because caelum has just been
					// assigned; both return early while it is null.
					ApplyCycle();
					ApplyTime();
				}
			}
			else if (caelum != null)
			{
				// Leaving Dynamic detaches the system from all viewports and disposes it. A later
				// switch back to Dynamic creates a fresh one from the stored settings.
				manager.RemoveCaelumSystem(caelum);
				caelum = null;
			}
		}

		private void ApplyCycle()
		{
			if (caelum == null)
			{
				return;
			}
			if (dayNightCycle)
			{
				caelum.ConfigureForDayAndNight();
			}
			else
			{
				caelum.ConfigureForEternalDaylight();
			}
		}

		private void ApplyTime()
		{
			if (caelum == null || !time.HasValue)
			{
				return;
			}
			DateTime t = time.Value;
			// Only whole fields are passed, so fractions of a second are dropped.
			caelum.SetGregorianDateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second);
		}
	}
}
