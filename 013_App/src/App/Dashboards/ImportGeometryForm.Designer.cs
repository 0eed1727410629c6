namespace App.Dashboards
{
    /// <summary>
    /// A form that allows users to import geometry data.
    /// </summary>
    internal class ImportGeometryForm : global::System.Windows.Forms.Form
    {
        private readonly global::Commands.CommandManager commandManager = new global::Commands.CommandManager(null);
        private global::System.EventHandler idleHandler;
        private global::AgentPopulations.IHostProvider hostProvider;
        private global::App.ListViews.AnimationTarget activeTarget;
        private global::System.ComponentModel.IContainer components;

        private global::System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private global::System.Windows.Forms.Panel panel2;
        private global::System.Windows.Forms.Button okButton;
        private global::System.Windows.Forms.Button cancelButton;
        private global::System.Windows.Forms.Panel panel3;
        private global::Timeline.View3DControl view3D1;
        private global::App.Editors.CommandBinder commandBinder;
        private global::DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
        private global::DevExpress.XtraBars.BarButtonItem viewTopDownButton;
        private global::DevExpress.XtraBars.BarButtonItem viewPerspectiveButton;
        private global::DevExpress.XtraBars.BarButtonItem showSizeHintButton;
        private global::DevExpress.XtraBars.BarButtonItem viewAllButton;
        private global::DevExpress.XtraBars.BarEditItem lengthEditItem;
        private global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        private global::DevExpress.XtraBars.BarEditItem widthEditItem;
        private global::DevExpress.XtraBars.BarEditItem heightEditItem;
        private global::DevExpress.XtraBars.BarStaticItem barStaticItem1;
        private global::DevExpress.XtraBars.BarStaticItem barStaticItem2;
        private global::DevExpress.XtraBars.BarStaticItem barStaticItem3;
        private global::DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
        private global::DevExpress.XtraBars.Ribbon.RibbonPageGroup viewGroup;
        private global::DevExpress.XtraBars.Ribbon.RibbonPageGroup objectSizeGroup;
        private global::DevExpress.XtraBars.BarButtonItem rotate90Button;
        private global::DevExpress.XtraBars.BarButtonItem rotateBack90Button;
        private global::DevExpress.XtraBars.BarButtonItem rotateBack10Button;
        private global::DevExpress.XtraBars.BarButtonItem rotate1Button;
        private global::DevExpress.XtraBars.Ribbon.RibbonPageGroup objectOrientationGroup;
        private global::DevExpress.XtraBars.BarButtonItem rotateBack1Button;
        private global::DevExpress.XtraBars.BarButtonItem rotate10Button;
        private global::DevExpress.XtraBars.BarSubItem rotateMenu;
        private global::DevExpress.XtraBars.BarEditItem nameEditItem;
        private global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit2;
        private global::DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repositoryItemMemoEdit1;
        private global::DevExpress.XtraBars.Ribbon.RibbonPageGroup symbolInfoGroup;
        private global::DevExpress.XtraBars.BarEditItem descriptionEditItem;
        private global::DevExpress.XtraEditors.Repository.RepositoryItemMemoExEdit repositoryItemMemoExEdit1;
        private global::DevExpress.XtraBars.BarButtonItem showDirHintButton;
        private global::DevExpress.XtraEditors.LabelControl statusLabel;
        private global::DevExpress.XtraBars.BarCheckItem useBackfaceButton;
        private global::DevExpress.XtraBars.Ribbon.RibbonPageGroup geometryGroup;
        private global::DevExpress.XtraBars.BarButtonItem selectionAnimationButtonItem;
        private global::DevExpress.XtraBars.PopupMenu selectAnimationPopupMenu;
        private global::DevExpress.XtraBars.BarButtonItem playAnimationButtonItem;
        private global::DevExpress.XtraBars.BarButtonItem stopAnimationButtonItem;
        private global::DevExpress.XtraBars.BarEditItem animationTimeEditItem;
        private global::DevExpress.XtraBars.BarEditItem animationDistanceEditItem;
        private global::DevExpress.XtraBars.BarStaticItem barStaticItem4;
        private global::DevExpress.XtraBars.BarStaticItem barStaticItem5;
        private global::DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage2;
        private global::DevExpress.XtraBars.Ribbon.RibbonPageGroup animationGroup;
        private global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit3;
        private global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit4;
        private global::DevExpress.XtraBars.BarButtonItem defaultForwardAnimationButtonItem;
        private global::DevExpress.XtraBars.BarButtonItem defaultIdleAnimationButtonItem;
        private global::DevExpress.XtraBars.BarEditItem animationNameEditItem;
        private global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit5;
        private global::DevExpress.XtraBars.BarStaticItem barStaticItem6;
        private global::DevExpress.XtraBars.BarButtonItem rotate180Button;
        private global::DevExpress.XtraBars.BarButtonItem rotateBack180Button;
        private global::DevExpress.XtraBars.BarButtonItem poseAnimationButtonItem;
        private global::DevExpress.XtraBars.BarButtonItem removeFirstAnimationFrameButtonItem;
        private global::DevExpress.XtraBars.BarButtonItem standupXButtonItem;
        private global::DevExpress.XtraBars.BarButtonItem standupZButtonItem;
        private global::DevExpress.XtraBars.BarButtonItem removeAnimationButton;
        private global::DevExpress.XtraBars.BarButtonItem addAnimationButton;
        private global::DevExpress.XtraBars.BarButtonItem removeRootMovementButton;
        private global::DevExpress.XtraBars.BarButtonItem rootBoneEditsButton;
        private global::DevExpress.XtraBars.PopupMenu popupMenu1;
        private global::DevExpress.XtraBars.BarButtonItem reorderAnimationsButton;
        private global::DevExpress.XtraBars.BarButtonItem removeBoneInfluencesButton;
        private global::DevExpress.XtraBars.BarButtonItem geometryEditsButton;
        private global::DevExpress.XtraBars.PopupMenu popupMenu2;
        private global::DevExpress.XtraBars.BarButtonItem adjustBindPoseBoneOrientationsButton;
        private global::DevExpress.XtraBars.BarButtonItem useEveryNFramesButtonItem;

        /// <summary>
        /// Function to construct and initialize the import geometry form.
        /// </summary>
        public ImportGeometryForm()
        {
            this.InitializeComponent();
            this.commandManager.RegisterAdapter(typeof(global::DevExpress.XtraBars.BarButtonItem), new global::App.Grid.TimeEditors.ButtonBinding());
            this.commandManager.RegisterAdapter(typeof(global::DevExpress.XtraBars.BarCheckItem), new global::App.ChartHosting.BarCheckItemBinding());
            this.commandManager.RegisterAdapter(typeof(global::DevExpress.XtraBars.BarEditItem), new global::App.ChartHosting.BarEditItemBinding(null));
            this.commandManager.RegisterAdapter(typeof(global::DevExpress.XtraBars.PopupMenu), new global::App.Grid.TimeEditors.PopupMenuBinding());
            this.commandManager.RegisterAdapter(typeof(global::DevExpress.XtraBars.Ribbon.RibbonPage), new global::App.Grid.TimeEditors.RibbonPageBinding());

            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ViewOrientationTopDown, this.ExecuteViewTopDown, this.UpdateViewTopDown, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ViewOrientationOrtho, this.ExecuteViewOrtho, this.UpdateViewOrtho, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ViewOrientationPerspective, this.ExecuteViewPerspective, this.UpdateViewPerspective, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ViewSizeHint, this.ExecuteSizeHint, this.UpdateSizeHint, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ViewDirectionHint, this.ExecuteDirectionHint, this.UpdateDirectionHint, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ViewAll3DObjects, this.ExecuteViewAll, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ObjectWidth, this.ExecuteObjectWidth, this.UpdateObjectWidth, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ObjectHeight, this.ExecuteObjectHeight, this.UpdateObjectHeight, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ObjectLength, this.ExecuteObjectLength, this.UpdateObjectLength, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ObjectName, this.ExecuteObjectName, this.UpdateObjectName, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ObjectDescription, this.ExecuteObjectDescription, this.UpdateObjectDescription, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RotateObject180, this.ExecuteRotate, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack180, this.ExecuteRotate, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RotateObject90, this.ExecuteRotate, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack90, this.ExecuteRotate, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RotateObject10, this.ExecuteRotate, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack10, this.ExecuteRotate, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RotateObject1, this.ExecuteRotate, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack1, this.ExecuteRotate, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.StandupObjectX, this.ExecuteStandupX, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.StandupObjectZ, this.ExecuteStandupZ, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.UseBackfaces, this.ExecuteUseBackfaces, this.UpdateUseBackfaces, (global::Commands.CommandItem.ExecutedHandler)null)).WithShortDescription(global::App.Resources.ImageResources.UseBackfacesLongDesc);
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.AnimationsAvailable, (global::Commands.CommandItem.ExecuteAsyncHandler)null, this.UpdateAnimationsAvailable, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.SelectActiveAnimation, this.ExecuteSelectAnimation, (global::Commands.CommandItem.UpdateHandler)null, this.GetAnimationChoices));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.PlayActiveAnimation, this.ExecutePlayAnimation, this.UpdatePlayAnimation, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.StopActiveAnimation, this.ExecuteStopAnimation, (global::Commands.CommandItem.UpdateHandler)null, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationTime, this.ExecuteAnimationTime, this.UpdateAnimationTime, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationDistance, this.ExecuteAnimationDistance, this.UpdateAnimationDistance, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationName, this.ExecuteAnimationName, this.UpdateAnimationName, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RemoveFirstAnimationFrame, this.ExecuteRemoveFirstFrame, this.UpdateRemoveFirstFrame, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.AddAnimation, this.ExecuteAddAnimation, this.UpdateAddAnimation, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RemoveAnimation, this.ExecuteRemoveAnimation, this.UpdateRemoveAnimation, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RemoveRootMovement, this.ExecuteRemoveRootMovement, this.UpdateRemoveRootMovement, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ReorderAnimations, this.ExecuteReorderAnimations, this.UpdateReorderAnimations, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.RemoveBoneInfluences, this.ExecuteRemoveBoneInfluences, this.UpdateRemoveBoneInfluences, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.AdjustBindPoseBoneOrientations, this.ExecuteAdjustBindPose, this.UpdateAdjustBindPose, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationSetFramesPerSecond, this.ExecuteFramesPerSecond, this.UpdateFramesPerSecond, (global::Commands.CommandItem.ExecutedHandler)null));
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationIsDefaultForwardAnimation, this.ExecuteDefaultForward, this.UpdateDefaultForward, (global::Commands.CommandItem.ExecutedHandler)null)).WithShortDescription(global::App.Resources.ImageResources.ActiveAnimationIsDefaultForwardAnimationLongDesc);
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationIsDefaultIdleAnimation, this.ExecuteDefaultIdle, this.UpdateDefaultIdle, (global::Commands.CommandItem.ExecutedHandler)null)).WithShortDescription(global::App.Resources.ImageResources.ActiveAnimationIsDefaultIdleAnimationLongDesc);
            this.commandManager.GetCommands().A(new global::Commands.CommandItem(global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationSetAsNewBindingPose, this.ExecuteSetBindPose, this.UpdateSetBindPose, (global::Commands.CommandItem.ExecutedHandler)null)).WithShortDescription(global::App.Resources.ImageResources.ActiveAnimationSetAsNewBindingPoseLongDesc);
            this.commandBinder.Hrm = this.commandManager;

            this.idleHandler = new global::System.EventHandler(this.OnApplicationIdle);
            global::System.Windows.Forms.Application.Idle += this.idleHandler;
            string decimalSeparator = global::System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            this.repositoryItemTextEdit1.Mask.EditMask = "-{0,1}\\d*\\" + decimalSeparator + "\\d*";
        }

        /// <summary>
        /// Function to switch the form to edit mode.
        /// </summary>
        public void ShowEditMode()
        {
            this.Text = "Edit";
            this.ribbonPage1.Text = "Edit";

            // hide some stuff
            this.symbolInfoGroup.Visible = false;
            this.geometryGroup.Visible = false;
        }

        /// <summary>
        /// Function to get or set the provider used to create the display host.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::AgentPopulations.IHostProvider Host
        {
            get
            {
                return this.hostProvider;
            }
            set
            {
                this.hostProvider = value;
            }
        }

        /// <summary>
        /// Function to set the target being edited.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::App.ListViews.AnimationTarget ActiveTarget
        {
            get
            {
                return this.activeTarget;
            }
            set
            {
                this.activeTarget = value;
                var host = (global::App.ChartHosting.SceneDisplay)this.hostProvider.CreateHost(global::AgentPopulations.HostKind.Standard);
                this.view3D1.ViewportWidth().A(host, (global::App.Adapters2.SceneView)this.activeTarget.GetPreview());
                this.activeTarget.GetPreview().V().Host = (global::App.ModelHelper.IModelScene)host;
                ((global::App.Adapters2.SceneView)this.activeTarget.GetPreview()).SetViewControl((global::Commands.IDisplayOptions)this.view3D1.ViewportWidth());
                this.activeTarget.GetPreview().e(true);
                this.activeTarget.GetPreview().F(true);
                this.activeTarget.GetPreview().aH();
                this.statusLabel.Text = this.activeTarget.GetVertexAndTriangleCounts();
            }
        }

        /// <summary>
        /// Function to handle the form closed event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnFormClosed(global::System.Windows.Forms.FormClosedEventArgs e)
        {
            if (this.activeTarget != null)
            {
                this.view3D1.ViewportWidth().A((global::App.ChartHosting.SceneDisplay)null, (global::App.Adapters2.SceneView)null);
                var host = (global::App.ChartHosting.SceneDisplay)this.activeTarget.GetPreview().V().Htr;
                this.activeTarget.GetPreview().V().Host = null;
                ((global::App.Adapters2.SceneView)this.activeTarget.GetPreview()).SetViewControl(null);
                host.Dispose();
                global::System.Windows.Forms.Application.Idle -= this.idleHandler;
            }

            base.OnFormClosed(e);
        }

        /// <summary>
        /// Function to handle the top down view action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteViewTopDown(global::Commands.CommandItem _)
        {
            ((global::App.Adapters2.SceneView)this.activeTarget.GetPreview()).SetOrientation(global::EvlaRex.DisplayOrientation.Top);
        }

        /// <summary>
        /// Function to determine if the view is top down.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateViewTopDown(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetPreview().w() == global::EvlaRex.DisplayOrientation.Top);
        }

        /// <summary>
        /// Function to handle the orthographic view orientation action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteViewOrtho(global::Commands.CommandItem _)
        {
            ((global::App.Adapters2.SceneView)this.activeTarget.GetPreview()).SetOrientation(global::EvlaRex.DisplayOrientation.Ortho);
        }

        /// <summary>
        /// Function to determine if the view orientation is orthographic.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateViewOrtho(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetPreview().w() == global::EvlaRex.DisplayOrientation.Ortho);
        }

        /// <summary>
        /// Function to handle the perspective view orientation action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteViewPerspective(global::Commands.CommandItem _)
        {
            ((global::App.Adapters2.SceneView)this.activeTarget.GetPreview()).SetOrientation(global::EvlaRex.DisplayOrientation.Perspective);
        }

        /// <summary>
        /// Function to determine if the view orientation is perspective.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateViewPerspective(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetPreview().w() == global::EvlaRex.DisplayOrientation.Perspective);
        }

        /// <summary>
        /// Function to handle the show size hint view action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteSizeHint(global::Commands.CommandItem _)
        {
            this.activeTarget.GetPreview().e(!this.activeTarget.GetPreview().aa());
        }

        /// <summary>
        /// Function to determine if the view shows the size hint.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateSizeHint(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetPreview().aa());
        }

        /// <summary>
        /// Function to handle the show direction hint view action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteDirectionHint(global::Commands.CommandItem _)
        {
            this.activeTarget.GetPreview().F(!this.activeTarget.GetPreview().aB());
        }

        /// <summary>
        /// Function to determine if the view shows the direction hint.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateDirectionHint(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetPreview().aB());
        }

        /// <summary>
        /// Function to handle view all 3d objects action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteViewAll(global::Commands.CommandItem _)
        {
            this.activeTarget.GetPreview().aH();
        }

        /// <summary>
        /// Function to handle editing the object width.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteObjectWidth(global::Commands.CommandItem command)
        {
            var newValue = 0.0f;
            if (float.TryParse(command.GetCurrentValue().ToString(), out newValue))
            {
                this.activeTarget.SetWidth(newValue);
            }
        }

        /// <summary>
        /// Function to get the width of the object.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateObjectWidth(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetWidth());
        }

        private void ExecuteObjectLength(global::Commands.CommandItem command)
        {
            var newValue = 0.0f;
            if (float.TryParse(command.GetCurrentValue().ToString(), out newValue))
            {
                this.activeTarget.SetLength(newValue);
            }
        }

        private void UpdateObjectLength(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetLength());
        }

        private void ExecuteObjectHeight(global::Commands.CommandItem command)
        {
            var newValue = 0.0f;
            if (float.TryParse(command.GetCurrentValue().ToString(), out newValue))
            {
                this.activeTarget.SetHeight(newValue);
            }
        }

        private void UpdateObjectHeight(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetHeight());
        }

        /// <summary>
        /// Function to handle the various rotation ui actions.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteRotate(global::Commands.CommandItem command)
        {
            var delta = 0.0f;
            switch (command.GetCommand())
            {
                case global::Dorvetec.Subdermal.DorvetecCommand.RotateObject180:
                    {
                        delta = (float)global::System.Math.PI;
                        break;
                    }
                case global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack180:
                    {
                        delta = -(float)global::System.Math.PI;
                        break;
                    }
                case global::Dorvetec.Subdermal.DorvetecCommand.RotateObject90:
                    {
                        delta = (float)global::System.Math.PI * 0.5f;
                        break;
                    }
                case global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack90:
                    {
                        delta = -(float)global::System.Math.PI * 0.5f;
                        break;
                    }
                case global::Dorvetec.Subdermal.DorvetecCommand.RotateObject10:
                    {
                        delta = (float)global::System.Math.PI / 18.0f;
                        break;
                    }
                case global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack10:
                    {
                        delta = -(float)global::System.Math.PI / 18.0f;
                        break;
                    }
                case global::Dorvetec.Subdermal.DorvetecCommand.RotateObject1:
                    {
                        delta = (float)global::System.Math.PI / 180.0f;
                        break;
                    }
                case global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack1:
                    {
                        delta = -(float)global::System.Math.PI / 180.0f;
                        break;
                    }
                default:
                    break;
            }

            this.activeTarget.SetRotation(this.activeTarget.GetRotation() + delta);
        }

        /// <summary>
        /// Function to handle standup along x axis action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteStandupX(global::Commands.CommandItem _)
        {
            this.activeTarget.StandUpAboutX();
        }

        /// <summary>
        /// Function to handle standup along z axis action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteStandupZ(global::Commands.CommandItem _)
        {
            this.activeTarget.StandUpAboutZ();
        }

        /// <summary>
        /// Function to handle editing the object name.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteObjectName(global::Commands.CommandItem command)
        {
            this.activeTarget.SetName(command.GetCurrentValue().ToString());
        }

        /// <summary>
        /// Function to get the object name.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateObjectName(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetName());
        }

        /// <summary>
        /// Function to handle editing the object description.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteObjectDescription(global::Commands.CommandItem command)
        {
            this.activeTarget.SetDescription(command.GetCurrentValue().ToString());
        }

        /// <summary>
        /// Function to get the object description.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateObjectDescription(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.GetDescription());
        }

        /// <summary>
        /// Function to handle the use backfaces action.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteUseBackfaces(global::Commands.CommandItem command)
        {
            this.activeTarget.SetUseBackface(!this.activeTarget.UsesBackface());
        }

        /// <summary>
        /// Function to determine if the target uses backfaces.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateUseBackfaces(global::Commands.CommandItem command)
        {
            command.SetCurrentValue(this.activeTarget.UsesBackface());
            command.SetEnabled(this.activeTarget.HasBackface());
        }

        /// <summary>
        /// Function to determine if the model has animations.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateAnimationsAvailable(global::Commands.CommandItem command)
        {
            if (!this.activeTarget.GetPreview().HasAnimations())
            {
                command.SetEnabled(false);
                command.SetVisible(false);
                command.SetAvailable(false);
            }
        }

        /// <summary>
        /// Function to handle animation selection action.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteSelectAnimation(global::Commands.CommandItem command)
        {
            var anim = command.GetCurrentValue() as global::Presentation.AnimationClip;
            this.activeTarget.GetPreview().SetSelectedAnimation(anim);
        }

        /// <summary>
        /// Function to populate list of available animations.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private object GetAnimationChoices(global::Commands.CommandItem _)
        {
            global::System.Collections.Generic.List<global::Commands.IMenuItem> choices = new global::System.Collections.Generic.List<global::Commands.IMenuItem>();
            choices.Add(new global::App.Commands.CommandMenuItem("[None]", global::Dorvetec.Subdermal.DorvetecCommand.SelectActiveAnimation, null));
            foreach (global::Presentation.AnimationClip anim in this.activeTarget.GetPreview().GetAnimations())
            {
                string value = anim.Name;
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = "[Unknown]";
                }

                if (anim.IsDefaultForward())
                {
                    value += string.Format(" (Default Forward, {0:F2} m/s)", anim.GetDistance());
                }
                else if (anim.IsDefaultIdle())
                {
                    value += " (Default Idle)";
                }
                else if (anim.GetDistance() > 0)
                {
                    value += string.Format(" (Forward, {0:F2} m/s)", anim.GetDistance());
                }

                choices.Add(new global::App.Commands.CommandMenuItem(value, global::Dorvetec.Subdermal.DorvetecCommand.SelectActiveAnimation, anim));
            }

            return choices;
        }

        /// <summary>
        /// Function to handle the play animation action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecutePlayAnimation(global::Commands.CommandItem _)
        {
            this.activeTarget.GetPreview().PlaySelectedAnimation();
        }

        /// <summary>
        /// Function to determine if an animation is selected.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdatePlayAnimation(global::Commands.CommandItem command)
        {
            command.SetEnabled(this.activeTarget.GetPreview().GetSelectedAnimation() != null);
        }

        /// <summary>
        /// Function to handle the stop animation action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteStopAnimation(global::Commands.CommandItem _)
        {
            this.activeTarget.GetPreview().StopAnimation();
        }

        /// <summary>
        /// Function to handle editing the animation time.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteAnimationTime(global::Commands.CommandItem command)
        {
            var newValue = 0.0;
            if (double.TryParse(command.GetCurrentValue().ToString(), out newValue))
            {
                this.activeTarget.GetPreview().A(newValue);
            }
        }

        /// <summary>
        /// Function to get the animation time.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateAnimationTime(global::Commands.CommandItem command)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(anim.LengthInSeconds);
            }
            else
            {
                command.SetEnabled(false);
                command.SetCurrentValue(0.0);
            }
        }

        /// <summary>
        /// Function to handle editing the animation distance.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteAnimationDistance(global::Commands.CommandItem command)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null)
            {
                var newValue = 0.0;
                if (double.TryParse(command.GetCurrentValue().ToString(), out newValue))
                {
                    anim.SetDistance(newValue);
                }
            }
        }

        /// <summary>
        /// Function to get the animation distance.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateAnimationDistance(global::Commands.CommandItem command)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(anim.a());
            }
            else
            {
                command.SetEnabled(false);
                command.SetCurrentValue(0.0);
            }
        }

        /// <summary>
        /// Function to handle editing the animation name.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void ExecuteAnimationName(global::Commands.CommandItem command)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null)
            {
                anim.Name = command.GetCurrentValue().ToString();
                this.activeTarget.GetPreview().aQ();
            }
        }

        /// <summary>
        /// Function to get the animation name.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateAnimationName(global::Commands.CommandItem command)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(anim.Name);
            }
            else
            {
                command.SetEnabled(false);
                command.SetCurrentValue(string.Empty);
            }
        }

        /// <summary>
        /// Function to handle remove first animation frame action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteRemoveFirstFrame(global::Commands.CommandItem _)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null && !this.activeTarget.GetPreview().HasNoSkeleton())
            {
                anim.RemoveFirstFrame();
                this.activeTarget.GetPreview().aq();
            }
        }

        /// <summary>
        /// Function to determine if the remove first anim frame ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateRemoveFirstFrame(global::Commands.CommandItem command)
        {
            command.SetEnabled(this.activeTarget.GetPreview().GetSelectedAnimation() != null && !this.activeTarget.GetPreview().HasNoSkeleton());
        }

        /// <summary>
        /// Function to handle add animation action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteAddAnimation(global::Commands.CommandItem _)
        {
            global::App.ListViews.AnimationTarget source = this.activeTarget.GetAnimationSource();
            if (source != null)
            {
                global::Presentation.AnimationClip[] anims = source.GetAnimationClips();
                if (anims != null)
                {
                    global::AldaLix.SkeletonBonePosition[] bonePositions = source.GetBindPose();
                    foreach (global::Presentation.AnimationClip anim in anims)
                    {
                        if (anim.Name != null && anim.Name.ToUpperInvariant().Contains("ANIMATION") && !string.IsNullOrWhiteSpace(source.GetName()))
                        {
                            anim.Name = source.GetName();
                        }

                        if (anim.Name != null && anim.Name.Length > 1)
                        {
                            anim.Name = char.ToUpperInvariant(anim.Name[0]) + anim.Name.Substring(1);
                        }

                        this.activeTarget.GetPreview().AddAnimation(anim, bonePositions);
                    }
                }
            }
        }

        /// <summary>
        /// Function to determine if the add animation ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateAddAnimation(global::Commands.CommandItem command)
        {
            command.SetEnabled(!this.activeTarget.GetPreview().HasNoSkeleton());
        }

        /// <summary>
        /// Function to handle remove animation action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteRemoveAnimation(global::Commands.CommandItem _)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null && !this.activeTarget.GetPreview().HasNoSkeleton())
            {
                var anims = global::System.Linq.Enumerable.ToArray(this.activeTarget.GetPreview().GetAnimations());
                var animIndex = global::System.Array.IndexOf(anims, anim);
                if (animIndex >= 0)
                {
                    var newAnim = anims[(animIndex + 1) % anims.Length];
                    if (!object.ReferenceEquals(newAnim, anim))
                    {
                        this.activeTarget.GetPreview().SetSelectedAnimation(newAnim);
                    }
                    else
                    {
                        this.activeTarget.GetPreview().SetSelectedAnimation(null);
                    }

                    this.activeTarget.GetPreview().RemoveAnimation(anim);
                }
            }
        }

        /// <summary>
        /// Function to determine if the remove animation ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateRemoveAnimation(global::Commands.CommandItem command)
        {
            command.SetEnabled(this.activeTarget.GetPreview().GetSelectedAnimation() != null && !this.activeTarget.GetPreview().HasNoSkeleton());
        }

        /// <summary>
        /// Function to handle remove root movement action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteRemoveRootMovement(global::Commands.CommandItem _)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null && !this.activeTarget.GetPreview().HasNoSkeleton())
            {
                this.activeTarget.GetPreview().RemoveRootMovement(anim);
            }
        }

        /// <summary>
        /// Function to determine if the remove root movement ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateRemoveRootMovement(global::Commands.CommandItem command)
        {
            command.SetEnabled(this.activeTarget.GetPreview().GetSelectedAnimation() != null && !this.activeTarget.GetPreview().HasNoSkeleton());
        }

        /// <summary>
        /// Function to handle the reorder animations action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteReorderAnimations(global::Commands.CommandItem _)
        {
            if (!this.activeTarget.GetPreview().HasNoSkeleton())
            {
                this.activeTarget.GetPreview().SortAnimationsByName();
            }
        }

        /// <summary>
        /// Function to determine if the reorder animations ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateReorderAnimations(global::Commands.CommandItem command)
        {
            command.SetEnabled(!this.activeTarget.GetPreview().HasNoSkeleton());
        }

        /// <summary>
        /// Function to handle remove bone influences action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteRemoveBoneInfluences(global::Commands.CommandItem _)
        {
            if (!this.activeTarget.GetPreview().HasNoSkeleton())
            {
                this.activeTarget.GetPreview().RemoveSkeleton();
            }
        }

        /// <summary>
        /// Function to determine if the remove bone influences ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateRemoveBoneInfluences(global::Commands.CommandItem command)
        {
            command.SetEnabled(!this.activeTarget.GetPreview().HasNoSkeleton());
        }

        /// <summary>
        /// Function to handle the adjust bind pose bone orientations action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteAdjustBindPose(global::Commands.CommandItem _)
        {
            if (!this.activeTarget.GetPreview().HasNoSkeleton())
            {
                this.activeTarget.GetPreview().ClearBindPoseOrientations();
            }
        }

        /// <summary>
        /// Function to determine if the adjust bind pose bone orientations ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateAdjustBindPose(global::Commands.CommandItem command)
        {
            command.SetEnabled(!this.activeTarget.GetPreview().HasNoSkeleton());
        }

        /// <summary>
        /// Function to handle the use every n frames action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteFramesPerSecond(global::Commands.CommandItem _)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null && !this.activeTarget.GetPreview().HasNoSkeleton())
            {
                this.activeTarget.GetPreview().HalveFrameRate(anim);
            }
        }

        /// <summary>
        /// Function to determine if the use every n frames ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateFramesPerSecond(global::Commands.CommandItem command)
        {
            command.SetEnabled(this.activeTarget.GetPreview().GetSelectedAnimation() != null && !this.activeTarget.GetPreview().HasNoSkeleton());
        }

        /// <summary>
        /// Function to handle editing the default forward animation flag action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteDefaultForward(global::Commands.CommandItem _)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null)
            {
                anim.SetDefaultForward(!anim.IsDefaultForward());
            }
        }

        /// <summary>
        /// Function to get the default forward animation flag.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateDefaultForward(global::Commands.CommandItem command)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null && anim.a() > 0)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(anim.IsDefaultForward());
            }
            else
            {
                command.SetEnabled(false);
                command.SetCurrentValue(false);
            }
        }

        /// <summary>
        /// Function to handle editing the idle animation flag action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteDefaultIdle(global::Commands.CommandItem _)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null)
            {
                anim.SetDefaultIdle(!anim.IsDefaultIdle());
            }
        }

        /// <summary>
        /// Function to get the idle animation flag.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateDefaultIdle(global::Commands.CommandItem command)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null && anim.a() == 0)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(anim.IsDefaultIdle());
            }
            else
            {
                command.SetEnabled(false);
                command.SetCurrentValue(false);
            }
        }

        /// <summary>
        /// Function to handle the set as bind pose action.
        /// </summary>
        /// <param name="_">The ui command caller.</param>
        private void ExecuteSetBindPose(global::Commands.CommandItem _)
        {
            var anim = this.activeTarget.GetPreview().GetSelectedAnimation();
            if (anim != null)
            {
                this.activeTarget.GetPreview().MakeFirstFrameBindPose(anim);
            }
        }

        /// <summary>
        /// Function to determine if the set as bind pose ui can be shown.
        /// </summary>
        /// <param name="command">The ui command caller.</param>
        private void UpdateSetBindPose(global::Commands.CommandItem command)
        {
            command.SetEnabled(this.activeTarget.GetPreview().GetSelectedAnimation() != null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(ImportGeometryForm));
            this.tableLayoutPanel1 = new global::System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new global::System.Windows.Forms.Panel();
            this.statusLabel = new global::DevExpress.XtraEditors.LabelControl();
            this.okButton = new global::System.Windows.Forms.Button();
            this.cancelButton = new global::System.Windows.Forms.Button();
            this.panel3 = new global::System.Windows.Forms.Panel();
            this.view3D1 = new global::Timeline.View3DControl();
            this.ribbonControl1 = new global::DevExpress.XtraBars.Ribbon.RibbonControl();
            this.viewTopDownButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.viewPerspectiveButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.showSizeHintButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.viewAllButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.lengthEditItem = new global::DevExpress.XtraBars.BarEditItem();
            this.repositoryItemTextEdit1 = new global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.widthEditItem = new global::DevExpress.XtraBars.BarEditItem();
            this.heightEditItem = new global::DevExpress.XtraBars.BarEditItem();
            this.barStaticItem1 = new global::DevExpress.XtraBars.BarStaticItem();
            this.barStaticItem2 = new global::DevExpress.XtraBars.BarStaticItem();
            this.barStaticItem3 = new global::DevExpress.XtraBars.BarStaticItem();
            this.rotate90Button = new global::DevExpress.XtraBars.BarButtonItem();
            this.rotateBack90Button = new global::DevExpress.XtraBars.BarButtonItem();
            this.rotateBack10Button = new global::DevExpress.XtraBars.BarButtonItem();
            this.rotate1Button = new global::DevExpress.XtraBars.BarButtonItem();
            this.rotateBack1Button = new global::DevExpress.XtraBars.BarButtonItem();
            this.rotate10Button = new global::DevExpress.XtraBars.BarButtonItem();
            this.rotateMenu = new global::DevExpress.XtraBars.BarSubItem();
            this.rotate180Button = new global::DevExpress.XtraBars.BarButtonItem();
            this.rotateBack180Button = new global::DevExpress.XtraBars.BarButtonItem();
            this.standupXButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.standupZButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.nameEditItem = new global::DevExpress.XtraBars.BarEditItem();
            this.repositoryItemTextEdit2 = new global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.descriptionEditItem = new global::DevExpress.XtraBars.BarEditItem();
            this.repositoryItemMemoExEdit1 = new global::DevExpress.XtraEditors.Repository.RepositoryItemMemoExEdit();
            this.showDirHintButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.useBackfaceButton = new global::DevExpress.XtraBars.BarCheckItem();
            this.selectionAnimationButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.selectAnimationPopupMenu = new global::DevExpress.XtraBars.PopupMenu(this.components);
            this.playAnimationButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.stopAnimationButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.animationTimeEditItem = new global::DevExpress.XtraBars.BarEditItem();
            this.animationDistanceEditItem = new global::DevExpress.XtraBars.BarEditItem();
            this.barStaticItem4 = new global::DevExpress.XtraBars.BarStaticItem();
            this.barStaticItem5 = new global::DevExpress.XtraBars.BarStaticItem();
            this.defaultForwardAnimationButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.defaultIdleAnimationButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.animationNameEditItem = new global::DevExpress.XtraBars.BarEditItem();
            this.repositoryItemTextEdit5 = new global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.barStaticItem6 = new global::DevExpress.XtraBars.BarStaticItem();
            this.poseAnimationButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.removeFirstAnimationFrameButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.removeAnimationButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.addAnimationButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.removeRootMovementButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.rootBoneEditsButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.popupMenu1 = new global::DevExpress.XtraBars.PopupMenu(this.components);
            this.useEveryNFramesButtonItem = new global::DevExpress.XtraBars.BarButtonItem();
            this.reorderAnimationsButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.removeBoneInfluencesButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.geometryEditsButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.popupMenu2 = new global::DevExpress.XtraBars.PopupMenu(this.components);
            this.adjustBindPoseBoneOrientationsButton = new global::DevExpress.XtraBars.BarButtonItem();
            this.ribbonPage1 = new global::DevExpress.XtraBars.Ribbon.RibbonPage();
            this.viewGroup = new global::DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.objectSizeGroup = new global::DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.objectOrientationGroup = new global::DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.symbolInfoGroup = new global::DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.geometryGroup = new global::DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.ribbonPage2 = new global::DevExpress.XtraBars.Ribbon.RibbonPage();
            this.animationGroup = new global::DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.repositoryItemMemoEdit1 = new global::DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
            this.repositoryItemTextEdit3 = new global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.repositoryItemTextEdit4 = new global::DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.commandBinder = new global::App.Editors.CommandBinder(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)this.ribbonControl1).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit1).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit2).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemMemoExEdit1).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.selectAnimationPopupMenu).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit5).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.popupMenu1).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.popupMenu2).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemMemoEdit1).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit3).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit4).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Absolute, 23F));
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.ribbonControl1, 0, 0);
            this.tableLayoutPanel1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new global::System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 115F));
            this.tableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 42F));
            this.tableLayoutPanel1.Size = new global::System.Drawing.Size(956, 539);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.statusLabel);
            this.panel2.Controls.Add(this.okButton);
            this.panel2.Controls.Add(this.cancelButton);
            this.panel2.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new global::System.Drawing.Point(3, 500);
            this.panel2.Name = "panel2";
            this.panel2.Size = new global::System.Drawing.Size(950, 36);
            this.panel2.TabIndex = 2;
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new global::System.Drawing.Point(10, 9);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new global::System.Drawing.Size(0, 13);
            this.statusLabel.TabIndex = 2;
            // 
            // okButton
            // 
            this.okButton.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right;
            this.okButton.DialogResult = global::System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new global::System.Drawing.Point(753, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new global::System.Drawing.Size(88, 27);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new global::System.Drawing.Point(848, 5);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new global::System.Drawing.Size(88, 27);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.view3D1);
            this.panel3.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new global::System.Drawing.Point(3, 118);
            this.panel3.Name = "panel3";
            this.panel3.Size = new global::System.Drawing.Size(950, 376);
            this.panel3.TabIndex = 1;
            // 
            // view3D1
            // 
            this.view3D1.AllowDrop = true;
            this.view3D1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.view3D1.Location = new global::System.Drawing.Point(0, 0);
            this.view3D1.Name = "view3D1";
            this.view3D1.Size = new global::System.Drawing.Size(950, 376);
            this.view3D1.TabIndex = 0;
            this.view3D1.Text = "view3D1";
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.ApplicationButtonText = null;
            this.ribbonControl1.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.ribbonControl1.EmptyAreaImageOptions.ImagePadding = new global::System.Windows.Forms.Padding(35);
            this.ribbonControl1.ExpandCollapseItem.Id = 0;
            this.ribbonControl1.Items.AddRange(new global::DevExpress.XtraBars.BarItem[] {
            this.ribbonControl1.ExpandCollapseItem,
            this.viewTopDownButton,
            this.viewPerspectiveButton,
            this.showSizeHintButton,
            this.viewAllButton,
            this.lengthEditItem,
            this.widthEditItem,
            this.heightEditItem,
            this.barStaticItem1,
            this.barStaticItem2,
            this.barStaticItem3,
            this.rotate90Button,
            this.rotateBack90Button,
            this.rotateBack10Button,
            this.rotate1Button,
            this.rotateBack1Button,
            this.rotate10Button,
            this.rotateMenu,
            this.nameEditItem,
            this.descriptionEditItem,
            this.showDirHintButton,
            this.useBackfaceButton,
            this.selectionAnimationButtonItem,
            this.playAnimationButtonItem,
            this.stopAnimationButtonItem,
            this.animationTimeEditItem,
            this.animationDistanceEditItem,
            this.barStaticItem4,
            this.barStaticItem5,
            this.defaultForwardAnimationButtonItem,
            this.defaultIdleAnimationButtonItem,
            this.animationNameEditItem,
            this.barStaticItem6,
            this.rotate180Button,
            this.rotateBack180Button,
            this.poseAnimationButtonItem,
            this.removeFirstAnimationFrameButtonItem,
            this.standupXButtonItem,
            this.standupZButtonItem,
            this.removeAnimationButton,
            this.addAnimationButton,
            this.removeRootMovementButton,
            this.rootBoneEditsButton,
            this.reorderAnimationsButton,
            this.removeBoneInfluencesButton,
            this.geometryEditsButton,
            this.adjustBindPoseBoneOrientationsButton,
            this.useEveryNFramesButtonItem});
            this.ribbonControl1.Location = new global::System.Drawing.Point(3, 3);
            this.ribbonControl1.MaxItemId = 53;
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.OptionsMenuMinWidth = 385;
            this.ribbonControl1.Pages.AddRange(new global::DevExpress.XtraBars.Ribbon.RibbonPage[] {
            this.ribbonPage1,
            this.ribbonPage2});
            this.ribbonControl1.RepositoryItems.AddRange(new global::DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit1,
            this.repositoryItemTextEdit2,
            this.repositoryItemMemoEdit1,
            this.repositoryItemMemoExEdit1,
            this.repositoryItemTextEdit3,
            this.repositoryItemTextEdit4,
            this.repositoryItemTextEdit5});
            this.ribbonControl1.ShowPageHeadersMode = global::DevExpress.XtraBars.Ribbon.ShowPageHeadersMode.Hide;
            this.ribbonControl1.Size = new global::System.Drawing.Size(950, 109);
            this.ribbonControl1.ToolbarLocation = global::DevExpress.XtraBars.Ribbon.RibbonQuickAccessToolbarLocation.Hidden;
            // 
            // viewTopDownButton
            // 
            this.viewTopDownButton.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.Check;
            this.viewTopDownButton.Caption = "2D";
            this.viewTopDownButton.Id = 1;
            this.viewTopDownButton.ImageOptions.Image = global::App.Resources.ImageResources.ViewAspectTopSmall;
            this.viewTopDownButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.ViewAspectTopLarge;
            this.viewTopDownButton.Name = "viewTopDownButton";
            this.viewTopDownButton.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
            this.commandBinder.A(this.viewTopDownButton, global::Dorvetec.Subdermal.DorvetecCommand.ViewOrientationTopDown);
            // 
            // viewPerspectiveButton
            // 
            this.viewPerspectiveButton.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.Check;
            this.viewPerspectiveButton.Caption = "3D";
            this.viewPerspectiveButton.Id = 3;
            this.viewPerspectiveButton.ImageOptions.Image = global::App.Resources.ImageResources.ViewAspectPerspectiveSmall;
            this.viewPerspectiveButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.ViewAspectPerspectiveLarge;
            this.viewPerspectiveButton.Name = "viewPerspectiveButton";
            this.viewPerspectiveButton.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
            this.commandBinder.A(this.viewPerspectiveButton, global::Dorvetec.Subdermal.DorvetecCommand.ViewOrientationPerspective);
            // 
            // showSizeHintButton
            // 
            this.showSizeHintButton.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.Check;
            this.showSizeHintButton.Caption = "Size Hint";
            this.showSizeHintButton.Id = 4;
            this.showSizeHintButton.ImageOptions.Image = global::App.Resources.ImageResources.ShowSizeHintSmall;
            this.showSizeHintButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.ShowSizeHintLarge;
            this.showSizeHintButton.Name = "showSizeHintButton";
            this.showSizeHintButton.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
            this.commandBinder.A(this.showSizeHintButton, global::Dorvetec.Subdermal.DorvetecCommand.ViewSizeHint);
            // 
            // viewAllButton
            // 
            this.viewAllButton.Caption = "View All";
            this.viewAllButton.Id = 5;
            this.viewAllButton.ImageOptions.Image = global::App.Resources.ImageResources.ViewAllSmall;
            this.viewAllButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.ViewAllLarge;
            this.viewAllButton.Name = "viewAllButton";
            this.commandBinder.A(this.viewAllButton, global::Dorvetec.Subdermal.DorvetecCommand.ViewAll3DObjects);
            // 
            // lengthEditItem
            // 
            this.lengthEditItem.Edit = this.repositoryItemTextEdit1;
            this.lengthEditItem.EditWidth = 100;
            this.lengthEditItem.Id = 6;
            this.lengthEditItem.Name = "lengthEditItem";
            this.commandBinder.A(this.lengthEditItem, global::Dorvetec.Subdermal.DorvetecCommand.ObjectLength);
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.AutoHeight = false;
            this.repositoryItemTextEdit1.Mask.MaskType = global::DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.repositoryItemTextEdit1.Mask.ShowPlaceHolders = false;
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // 
            // widthEditItem
            // 
            this.widthEditItem.Edit = this.repositoryItemTextEdit1;
            this.widthEditItem.EditWidth = 100;
            this.widthEditItem.Id = 7;
            this.widthEditItem.Name = "widthEditItem";
            this.commandBinder.A(this.widthEditItem, global::Dorvetec.Subdermal.DorvetecCommand.ObjectWidth);
            // 
            // heightEditItem
            // 
            this.heightEditItem.Edit = this.repositoryItemTextEdit1;
            this.heightEditItem.EditWidth = 100;
            this.heightEditItem.Id = 8;
            this.heightEditItem.Name = "heightEditItem";
            this.commandBinder.A(this.heightEditItem, global::Dorvetec.Subdermal.DorvetecCommand.ObjectHeight);
            // 
            // barStaticItem1
            // 
            this.barStaticItem1.Caption = "Length:";
            this.barStaticItem1.Id = 9;
            this.barStaticItem1.Name = "barStaticItem1";
            // 
            // barStaticItem2
            // 
            this.barStaticItem2.Caption = "Width:";
            this.barStaticItem2.Id = 10;
            this.barStaticItem2.Name = "barStaticItem2";
            // 
            // barStaticItem3
            // 
            this.barStaticItem3.Caption = "Height:";
            this.barStaticItem3.Id = 11;
            this.barStaticItem3.Name = "barStaticItem3";
            // 
            // rotate90Button
            // 
            this.rotate90Button.Caption = "Rotate 90";
            this.rotate90Button.Id = 12;
            this.rotate90Button.ImageOptions.Image = global::App.Resources.ImageResources.RotateCCSmall;
            this.rotate90Button.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateCCLarge;
            this.rotate90Button.Name = "rotate90Button";
            this.commandBinder.A(this.rotate90Button, global::Dorvetec.Subdermal.DorvetecCommand.RotateObject90);
            // 
            // rotateBack90Button
            // 
            this.rotateBack90Button.Caption = "Rotate -90";
            this.rotateBack90Button.Id = 13;
            this.rotateBack90Button.ImageOptions.Image = global::App.Resources.ImageResources.RotateClockwiseSmall;
            this.rotateBack90Button.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateClockwiseLarge;
            this.rotateBack90Button.Name = "rotateBack90Button";
            this.commandBinder.A(this.rotateBack90Button, global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack90);
            // 
            // rotateBack10Button
            // 
            this.rotateBack10Button.Caption = "Rotate -10";
            this.rotateBack10Button.Id = 15;
            this.rotateBack10Button.ImageOptions.Image = global::App.Resources.ImageResources.RotateClockwiseSmall;
            this.rotateBack10Button.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateClockwiseLarge;
            this.rotateBack10Button.Name = "rotateBack10Button";
            this.commandBinder.A(this.rotateBack10Button, global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack10);
            // 
            // rotate1Button
            // 
            this.rotate1Button.Caption = "Rotate 1";
            this.rotate1Button.Id = 16;
            this.rotate1Button.ImageOptions.Image = global::App.Resources.ImageResources.RotateCCSmall;
            this.rotate1Button.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateCCLarge;
            this.rotate1Button.Name = "rotate1Button";
            this.commandBinder.A(this.rotate1Button, global::Dorvetec.Subdermal.DorvetecCommand.RotateObject1);
            // 
            // rotateBack1Button
            // 
            this.rotateBack1Button.Caption = "Rotate -1";
            this.rotateBack1Button.Id = 17;
            this.rotateBack1Button.ImageOptions.Image = global::App.Resources.ImageResources.RotateClockwiseSmall;
            this.rotateBack1Button.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateClockwiseLarge;
            this.rotateBack1Button.Name = "rotateBack1Button";
            this.commandBinder.A(this.rotateBack1Button, global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack1);
            // 
            // rotate10Button
            // 
            this.rotate10Button.Caption = "Rotate 10";
            this.rotate10Button.Id = 18;
            this.rotate10Button.ImageOptions.Image = global::App.Resources.ImageResources.RotateCCSmall;
            this.rotate10Button.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateCCLarge;
            this.rotate10Button.Name = "rotate10Button";
            this.commandBinder.A(this.rotate10Button, global::Dorvetec.Subdermal.DorvetecCommand.RotateObject10);
            // 
            // rotateMenu
            // 
            this.rotateMenu.Caption = "Rotate";
            this.rotateMenu.Id = 19;
            this.rotateMenu.ImageOptions.Image = global::App.Resources.ImageResources.RotateObjectSmall;
            this.rotateMenu.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateObjectLarge;
            this.rotateMenu.LinksPersistInfo.AddRange(new global::DevExpress.XtraBars.LinkPersistInfo[] {
            new global::DevExpress.XtraBars.LinkPersistInfo(this.rotate180Button),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.rotateBack180Button),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.rotate90Button, true),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.rotateBack90Button),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.rotate10Button, true),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.rotateBack10Button),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.rotate1Button, true),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.rotateBack1Button),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.standupXButtonItem, true),
            new global::DevExpress.XtraBars.LinkPersistInfo(this.standupZButtonItem)});
            this.rotateMenu.Name = "rotateMenu";
            // 
            // rotate180Button
            // 
            this.rotate180Button.Caption = "Rotate 180";
            this.rotate180Button.Id = 37;
            this.rotate180Button.ImageOptions.Image = global::App.Resources.ImageResources.RotateCCSmall;
            this.rotate180Button.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateCCLarge;
            this.rotate180Button.Name = "rotate180Button";
            this.commandBinder.A(this.rotate180Button, global::Dorvetec.Subdermal.DorvetecCommand.RotateObject180);
            // 
            // rotateBack180Button
            // 
            this.rotateBack180Button.Caption = "Rotate -180";
            this.rotateBack180Button.Id = 38;
            this.rotateBack180Button.ImageOptions.Image = global::App.Resources.ImageResources.RotateClockwiseSmall;
            this.rotateBack180Button.ImageOptions.LargeImage = global::App.Resources.ImageResources.RotateClockwiseLarge;
            this.rotateBack180Button.Name = "rotateBack180Button";
            this.commandBinder.A(this.rotateBack180Button, global::Dorvetec.Subdermal.DorvetecCommand.RotateObjectBack180);
            // 
            // standupXButtonItem
            // 
            this.standupXButtonItem.Caption = "Standup Object Along X";
            this.standupXButtonItem.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.standupXButtonItem.Id = 41;
            this.standupXButtonItem.Name = "standupXButtonItem";
            this.commandBinder.A(this.standupXButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.StandupObjectX);
            // 
            // standupZButtonItem
            // 
            this.standupZButtonItem.Caption = "Standup Object Along Z";
            this.standupZButtonItem.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.standupZButtonItem.Id = 42;
            this.standupZButtonItem.Name = "standupZButtonItem";
            this.commandBinder.A(this.standupZButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.StandupObjectZ);
            // 
            // nameEditItem
            // 
            this.nameEditItem.Caption = "Name:";
            this.nameEditItem.Edit = this.repositoryItemTextEdit2;
            this.nameEditItem.EditWidth = 100;
            this.nameEditItem.Id = 20;
            this.nameEditItem.Name = "nameEditItem";
            this.commandBinder.A(this.nameEditItem, global::Dorvetec.Subdermal.DorvetecCommand.ObjectName);
            // 
            // repositoryItemTextEdit2
            // 
            this.repositoryItemTextEdit2.AutoHeight = false;
            this.repositoryItemTextEdit2.Name = "repositoryItemTextEdit2";
            // 
            // descriptionEditItem
            // 
            this.descriptionEditItem.Caption = "Description:";
            this.descriptionEditItem.Edit = this.repositoryItemMemoExEdit1;
            this.descriptionEditItem.EditWidth = 75;
            this.descriptionEditItem.Id = 22;
            this.descriptionEditItem.Name = "descriptionEditItem";
            this.commandBinder.A(this.descriptionEditItem, global::Dorvetec.Subdermal.DorvetecCommand.ObjectDescription);
            // 
            // repositoryItemMemoExEdit1
            // 
            this.repositoryItemMemoExEdit1.AutoHeight = false;
            this.repositoryItemMemoExEdit1.Buttons.AddRange(new global::DevExpress.XtraEditors.Controls.EditorButton[] {
            new global::DevExpress.XtraEditors.Controls.EditorButton(global::DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemMemoExEdit1.Name = "repositoryItemMemoExEdit1";
            // 
            // showDirHintButton
            // 
            this.showDirHintButton.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.Check;
            this.showDirHintButton.Caption = "Direction Hint";
            this.showDirHintButton.Id = 23;
            this.showDirHintButton.ImageOptions.Image = global::App.Resources.ImageResources.ShowDirectionSmall;
            this.showDirHintButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.ShowDirectionLarge;
            this.showDirHintButton.Name = "showDirHintButton";
            this.showDirHintButton.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText;
            this.commandBinder.A(this.showDirHintButton, global::Dorvetec.Subdermal.DorvetecCommand.ViewDirectionHint);
            // 
            // useBackfaceButton
            // 
            this.useBackfaceButton.Caption = "Use Backfaces";
            this.useBackfaceButton.Id = 24;
            this.useBackfaceButton.ImageOptions.Image = global::App.Resources.ImageResources.UseBackfacesSmall;
            this.useBackfaceButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.UseBackfacesLarge;
            this.useBackfaceButton.Name = "useBackfaceButton";
            this.commandBinder.A(this.useBackfaceButton, global::Dorvetec.Subdermal.DorvetecCommand.UseBackfaces);
            // 
            // selectionAnimationButtonItem
            // 
            this.selectionAnimationButtonItem.ActAsDropDown = true;
            this.selectionAnimationButtonItem.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.selectionAnimationButtonItem.Caption = "Select Animation";
            this.selectionAnimationButtonItem.DropDownControl = this.selectAnimationPopupMenu;
            this.selectionAnimationButtonItem.Id = 25;
            this.selectionAnimationButtonItem.ImageOptions.Image = global::App.Resources.ImageResources.SelectAnimationSmall;
            this.selectionAnimationButtonItem.ImageOptions.LargeImage = global::App.Resources.ImageResources.SelectAnimationLarge;
            this.selectionAnimationButtonItem.Name = "selectionAnimationButtonItem";
            this.commandBinder.A(this.selectionAnimationButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.SelectActiveAnimation);
            // 
            // selectAnimationPopupMenu
            // 
            this.selectAnimationPopupMenu.Name = "selectAnimationPopupMenu";
            this.selectAnimationPopupMenu.Ribbon = this.ribbonControl1;
            this.commandBinder.A(this.selectAnimationPopupMenu, global::Dorvetec.Subdermal.DorvetecCommand.SelectActiveAnimation);
            // 
            // playAnimationButtonItem
            // 
            this.playAnimationButtonItem.Caption = "Play";
            this.playAnimationButtonItem.Id = 26;
            this.playAnimationButtonItem.ImageOptions.Image = global::App.Resources.ImageResources.PlayAnimationSmall;
            this.playAnimationButtonItem.ImageOptions.LargeImage = global::App.Resources.ImageResources.PlayAnimationLarge;
            this.playAnimationButtonItem.Name = "playAnimationButtonItem";
            this.commandBinder.A(this.playAnimationButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.PlayActiveAnimation);
            // 
            // stopAnimationButtonItem
            // 
            this.stopAnimationButtonItem.Caption = "Stop";
            this.stopAnimationButtonItem.Id = 27;
            this.stopAnimationButtonItem.ImageOptions.Image = global::App.Resources.ImageResources.StopAnimationSmall;
            this.stopAnimationButtonItem.ImageOptions.LargeImage = global::App.Resources.ImageResources.StopAnimationLarge;
            this.stopAnimationButtonItem.Name = "stopAnimationButtonItem";
            this.commandBinder.A(this.stopAnimationButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.StopActiveAnimation);
            // 
            // animationTimeEditItem
            // 
            this.animationTimeEditItem.Edit = this.repositoryItemTextEdit1;
            this.animationTimeEditItem.EditWidth = 125;
            this.animationTimeEditItem.Id = 28;
            this.animationTimeEditItem.Name = "animationTimeEditItem";
            this.commandBinder.A(this.animationTimeEditItem, global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationTime);
            // 
            // animationDistanceEditItem
            // 
            this.animationDistanceEditItem.Edit = this.repositoryItemTextEdit1;
            this.animationDistanceEditItem.EditWidth = 125;
            this.animationDistanceEditItem.Id = 29;
            this.animationDistanceEditItem.Name = "animationDistanceEditItem";
            this.commandBinder.A(this.animationDistanceEditItem, global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationDistance);
            // 
            // barStaticItem4
            // 
            this.barStaticItem4.Caption = "Time (seconds):";
            this.barStaticItem4.Id = 30;
            this.barStaticItem4.Name = "barStaticItem4";
            // 
            // barStaticItem5
            // 
            this.barStaticItem5.Caption = "Distance (meters):";
            this.barStaticItem5.Id = 31;
            this.barStaticItem5.Name = "barStaticItem5";
            // 
            // defaultForwardAnimationButtonItem
            // 
            this.defaultForwardAnimationButtonItem.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.Check;
            this.defaultForwardAnimationButtonItem.Caption = "Default Forward Animation";
            this.defaultForwardAnimationButtonItem.Id = 33;
            this.defaultForwardAnimationButtonItem.ImageOptions.Image = global::App.Resources.ImageResources.DefaultForwardAnimationSmall;
            this.defaultForwardAnimationButtonItem.ImageOptions.LargeImage = global::App.Resources.ImageResources.DefaultForwardAnimationLarge;
            this.defaultForwardAnimationButtonItem.Name = "defaultForwardAnimationButtonItem";
            this.defaultForwardAnimationButtonItem.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText | global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithoutText;
            this.commandBinder.A(this.defaultForwardAnimationButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationIsDefaultForwardAnimation);
            // 
            // defaultIdleAnimationButtonItem
            // 
            this.defaultIdleAnimationButtonItem.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.Check;
            this.defaultIdleAnimationButtonItem.Caption = "Default Idle Animation";
            this.defaultIdleAnimationButtonItem.Id = 34;
            this.defaultIdleAnimationButtonItem.ImageOptions.Image = global::App.Resources.ImageResources.DefaultIdleAnimationSmall;
            this.defaultIdleAnimationButtonItem.ImageOptions.LargeImage = global::App.Resources.ImageResources.DefaultIdleAnimationLarge;
            this.defaultIdleAnimationButtonItem.Name = "defaultIdleAnimationButtonItem";
            this.defaultIdleAnimationButtonItem.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText | global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithoutText;
            this.commandBinder.A(this.defaultIdleAnimationButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationIsDefaultIdleAnimation);
            // 
            // animationNameEditItem
            // 
            this.animationNameEditItem.Edit = this.repositoryItemTextEdit5;
            this.animationNameEditItem.EditWidth = 125;
            this.animationNameEditItem.Id = 35;
            this.animationNameEditItem.Name = "animationNameEditItem";
            this.commandBinder.A(this.animationNameEditItem, global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationName);
            // 
            // repositoryItemTextEdit5
            // 
            this.repositoryItemTextEdit5.AutoHeight = false;
            this.repositoryItemTextEdit5.Name = "repositoryItemTextEdit5";
            // 
            // barStaticItem6
            // 
            this.barStaticItem6.Caption = "Name:";
            this.barStaticItem6.Id = 36;
            this.barStaticItem6.Name = "barStaticItem6";
            // 
            // poseAnimationButtonItem
            // 
            this.poseAnimationButtonItem.Caption = "Set As Bind Pose";
            this.poseAnimationButtonItem.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.poseAnimationButtonItem.Id = 39;
            this.poseAnimationButtonItem.ImageOptions.Image = global::App.Resources.ImageResources.PoseAnimationSmall;
            this.poseAnimationButtonItem.ImageOptions.LargeImage = global::App.Resources.ImageResources.PoseAnimationLarge;
            this.poseAnimationButtonItem.Name = "poseAnimationButtonItem";
            this.commandBinder.A(this.poseAnimationButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationSetAsNewBindingPose);
            // 
            // removeFirstAnimationFrameButtonItem
            // 
            this.removeFirstAnimationFrameButtonItem.Caption = "Remove First Frame";
            this.removeFirstAnimationFrameButtonItem.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.removeFirstAnimationFrameButtonItem.Id = 40;
            this.removeFirstAnimationFrameButtonItem.ImageOptions.Image = global::App.Resources.ImageResources.DeleteFirstAnimationFrameSmall;
            this.removeFirstAnimationFrameButtonItem.ImageOptions.LargeImage = global::App.Resources.ImageResources.DeleteFirstAnimationFrameLarge;
            this.removeFirstAnimationFrameButtonItem.Name = "removeFirstAnimationFrameButtonItem";
            this.commandBinder.A(this.removeFirstAnimationFrameButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.RemoveFirstAnimationFrame);
            // 
            // removeAnimationButton
            // 
            this.removeAnimationButton.Caption = "Remove Animation";
            this.removeAnimationButton.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.removeAnimationButton.Id = 43;
            this.removeAnimationButton.ImageOptions.Image = global::App.Resources.ImageResources.RemoveAnimationSmall;
            this.removeAnimationButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.RemoveAnimationLarge;
            this.removeAnimationButton.Name = "removeAnimationButton";
            this.removeAnimationButton.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText | global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithoutText;
            this.commandBinder.A(this.removeAnimationButton, global::Dorvetec.Subdermal.DorvetecCommand.RemoveAnimation);
            // 
            // addAnimationButton
            // 
            this.addAnimationButton.Caption = "Add Animation";
            this.addAnimationButton.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.addAnimationButton.Id = 44;
            this.addAnimationButton.ImageOptions.Image = global::App.Resources.ImageResources.AddAnimationSmall;
            this.addAnimationButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.AddAnimationLarge;
            this.addAnimationButton.Name = "addAnimationButton";
            this.addAnimationButton.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText | global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithoutText;
            this.commandBinder.A(this.addAnimationButton, global::Dorvetec.Subdermal.DorvetecCommand.AddAnimation);
            // 
            // removeRootMovementButton
            // 
            this.removeRootMovementButton.Caption = "Animate In Place";
            this.removeRootMovementButton.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.removeRootMovementButton.Id = 45;
            this.removeRootMovementButton.ImageOptions.Image = global::App.Resources.ImageResources.RemoveRootMovementSmall;
            this.removeRootMovementButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.RemoveRootMovementLarge;
            this.removeRootMovementButton.Name = "removeRootMovementButton";
            this.removeRootMovementButton.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText | global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithoutText;
            this.commandBinder.A(this.removeRootMovementButton, global::Dorvetec.Subdermal.DorvetecCommand.RemoveRootMovement);
            // 
            // rootBoneEditsButton
            // 
            this.rootBoneEditsButton.ActAsDropDown = true;
            this.rootBoneEditsButton.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.rootBoneEditsButton.Caption = "Animation Edits";
            this.rootBoneEditsButton.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.rootBoneEditsButton.DropDownControl = this.popupMenu1;
            this.rootBoneEditsButton.Id = 47;
            this.rootBoneEditsButton.ImageOptions.Image = global::App.Resources.ImageResources.RootBoneEditSmall;
            this.rootBoneEditsButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.RootBoneEditLarge;
            this.rootBoneEditsButton.Name = "rootBoneEditsButton";
            this.rootBoneEditsButton.RibbonStyle = global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithText | global::DevExpress.XtraBars.Ribbon.RibbonItemStyles.SmallWithoutText;
            // 
            // popupMenu1
            // 
            this.popupMenu1.ItemLinks.Add(this.removeRootMovementButton);
            this.popupMenu1.ItemLinks.Add(this.useEveryNFramesButtonItem);
            this.popupMenu1.Name = "popupMenu1";
            this.popupMenu1.Ribbon = this.ribbonControl1;
            // 
            // useEveryNFramesButtonItem
            // 
            this.useEveryNFramesButtonItem.Caption = "Use Every N Frames";
            this.useEveryNFramesButtonItem.Id = 52;
            this.useEveryNFramesButtonItem.Name = "useEveryNFramesButtonItem";
            this.commandBinder.A(this.useEveryNFramesButtonItem, global::Dorvetec.Subdermal.DorvetecCommand.ActiveAnimationSetFramesPerSecond);
            // 
            // reorderAnimationsButton
            // 
            this.reorderAnimationsButton.Caption = "Reorder Animations";
            this.reorderAnimationsButton.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.reorderAnimationsButton.Id = 48;
            this.reorderAnimationsButton.ImageOptions.Image = global::App.Resources.ImageResources.ReorderAnimationsSmall;
            this.reorderAnimationsButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.ReorderAnimationsLarge;
            this.reorderAnimationsButton.Name = "reorderAnimationsButton";
            this.commandBinder.A(this.reorderAnimationsButton, global::Dorvetec.Subdermal.DorvetecCommand.ReorderAnimations);
            // 
            // removeBoneInfluencesButton
            // 
            this.removeBoneInfluencesButton.Caption = "Remove Bone Influences";
            this.removeBoneInfluencesButton.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.removeBoneInfluencesButton.Id = 49;
            this.removeBoneInfluencesButton.ImageOptions.Image = global::App.Resources.ImageResources.RemoveBoneInfluencesSmall;
            this.removeBoneInfluencesButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.RemoveBoneInfluencesLarge;
            this.removeBoneInfluencesButton.Name = "removeBoneInfluencesButton";
            this.commandBinder.A(this.removeBoneInfluencesButton, global::Dorvetec.Subdermal.DorvetecCommand.RemoveBoneInfluences);
            // 
            // geometryEditsButton
            // 
            this.geometryEditsButton.ActAsDropDown = true;
            this.geometryEditsButton.ButtonStyle = global::DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.geometryEditsButton.Caption = "Geometry Edits";
            this.geometryEditsButton.CategoryGuid = new global::System.Guid("6ffddb2b-9015-4d97-a4c1-91613e0ef537");
            this.geometryEditsButton.DropDownControl = this.popupMenu2;
            this.geometryEditsButton.Id = 50;
            this.geometryEditsButton.ImageOptions.Image = global::App.Resources.ImageResources.PoseAnimationSmall;
            this.geometryEditsButton.ImageOptions.LargeImage = global::App.Resources.ImageResources.PoseAnimationLarge;
            this.geometryEditsButton.Name = "geometryEditsButton";
            // 
            // popupMenu2
            // 
            this.popupMenu2.ItemLinks.Add(this.poseAnimationButtonItem);
            this.popupMenu2.ItemLinks.Add(this.removeBoneInfluencesButton);
            this.popupMenu2.ItemLinks.Add(this.adjustBindPoseBoneOrientationsButton);
            this.popupMenu2.Name = "popupMenu2";
            this.popupMenu2.Ribbon = this.ribbonControl1;
            // 
            // adjustBindPoseBoneOrientationsButton
            // 
            this.adjustBindPoseBoneOrientationsButton.Caption = "Adjust Bind Bone Orientations";
            this.adjustBindPoseBoneOrientationsButton.Id = 51;
            this.adjustBindPoseBoneOrientationsButton.Name = "adjustBindPoseBoneOrientationsButton";
            this.commandBinder.A(this.adjustBindPoseBoneOrientationsButton, global::Dorvetec.Subdermal.DorvetecCommand.AdjustBindPoseBoneOrientations);
            // 
            // ribbonPage1
            // 
            this.ribbonPage1.Groups.AddRange(new global::DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.viewGroup,
            this.objectSizeGroup,
            this.objectOrientationGroup,
            this.symbolInfoGroup,
            this.geometryGroup});
            this.ribbonPage1.Name = "ribbonPage1";
            this.ribbonPage1.Text = "Import";
            // 
            // viewGroup
            // 
            this.viewGroup.CaptionButtonVisible = global::DevExpress.Utils.DefaultBoolean.False;
            this.viewGroup.ItemLinks.Add(this.viewTopDownButton);
            this.viewGroup.ItemLinks.Add(this.viewPerspectiveButton);
            this.viewGroup.ItemLinks.Add(this.viewAllButton, true);
            this.viewGroup.ItemLinks.Add(this.showSizeHintButton, true);
            this.viewGroup.ItemLinks.Add(this.showDirHintButton);
            this.viewGroup.Name = "viewGroup";
            this.viewGroup.Text = "View";
            // 
            // objectSizeGroup
            // 
            this.objectSizeGroup.CaptionButtonVisible = global::DevExpress.Utils.DefaultBoolean.False;
            this.objectSizeGroup.ItemLinks.Add(this.barStaticItem1);
            this.objectSizeGroup.ItemLinks.Add(this.barStaticItem2);
            this.objectSizeGroup.ItemLinks.Add(this.barStaticItem3);
            this.objectSizeGroup.ItemLinks.Add(this.lengthEditItem);
            this.objectSizeGroup.ItemLinks.Add(this.widthEditItem);
            this.objectSizeGroup.ItemLinks.Add(this.heightEditItem);
            this.objectSizeGroup.Name = "objectSizeGroup";
            this.objectSizeGroup.Text = "Object Size (Meters)";
            // 
            // objectOrientationGroup
            // 
            this.objectOrientationGroup.CaptionButtonVisible = global::DevExpress.Utils.DefaultBoolean.False;
            this.objectOrientationGroup.ItemLinks.Add(this.rotateMenu);
            this.objectOrientationGroup.Name = "objectOrientationGroup";
            this.objectOrientationGroup.Text = "Orientation";
            // 
            // symbolInfoGroup
            // 
            this.symbolInfoGroup.CaptionButtonVisible = global::DevExpress.Utils.DefaultBoolean.False;
            this.symbolInfoGroup.ItemLinks.Add(this.nameEditItem);
            this.symbolInfoGroup.ItemLinks.Add(this.descriptionEditItem);
            this.symbolInfoGroup.Name = "symbolInfoGroup";
            this.symbolInfoGroup.Text = "Information";
            // 
            // geometryGroup
            // 
            this.geometryGroup.CaptionButtonVisible = global::DevExpress.Utils.DefaultBoolean.False;
            this.geometryGroup.ItemLinks.Add(this.useBackfaceButton);
            this.geometryGroup.Name = "geometryGroup";
            this.geometryGroup.Text = "Geometry";
            // 
            // ribbonPage2
            // 
            this.ribbonPage2.Groups.AddRange(new global::DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.animationGroup});
            this.ribbonPage2.Name = "ribbonPage2";
            this.commandBinder.A(this.ribbonPage2, global::Dorvetec.Subdermal.DorvetecCommand.AnimationsAvailable);
            this.ribbonPage2.Text = "Animation";
            // 
            // animationGroup
            // 
            this.animationGroup.ItemLinks.Add(this.selectionAnimationButtonItem);
            this.animationGroup.ItemLinks.Add(this.reorderAnimationsButton);
            this.animationGroup.ItemLinks.Add(this.addAnimationButton, true);
            this.animationGroup.ItemLinks.Add(this.removeAnimationButton);
            this.animationGroup.ItemLinks.Add(this.rootBoneEditsButton);
            this.animationGroup.ItemLinks.Add(this.playAnimationButtonItem, true);
            this.animationGroup.ItemLinks.Add(this.stopAnimationButtonItem);
            this.animationGroup.ItemLinks.Add(this.barStaticItem6, true);
            this.animationGroup.ItemLinks.Add(this.barStaticItem4);
            this.animationGroup.ItemLinks.Add(this.barStaticItem5);
            this.animationGroup.ItemLinks.Add(this.animationNameEditItem);
            this.animationGroup.ItemLinks.Add(this.animationTimeEditItem);
            this.animationGroup.ItemLinks.Add(this.animationDistanceEditItem);
            this.animationGroup.ItemLinks.Add(this.defaultForwardAnimationButtonItem, true);
            this.animationGroup.ItemLinks.Add(this.defaultIdleAnimationButtonItem);
            this.animationGroup.ItemLinks.Add(this.geometryEditsButton, true);
            this.animationGroup.ItemLinks.Add(this.removeFirstAnimationFrameButtonItem, true);
            this.animationGroup.Name = "animationGroup";
            this.animationGroup.Text = "Animation";
            // 
            // repositoryItemMemoEdit1
            // 
            this.repositoryItemMemoEdit1.Name = "repositoryItemMemoEdit1";
            // 
            // repositoryItemTextEdit3
            // 
            this.repositoryItemTextEdit3.AutoHeight = false;
            this.repositoryItemTextEdit3.Name = "repositoryItemTextEdit3";
            // 
            // repositoryItemTextEdit4
            // 
            this.repositoryItemTextEdit4.AutoHeight = false;
            this.repositoryItemTextEdit4.Name = "repositoryItemTextEdit4";
            // 
            // ImportGeometryForm
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(956, 539);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = (global::System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportGeometryForm";
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            ((global::System.ComponentModel.ISupportInitialize)this.ribbonControl1).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit1).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit2).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemMemoExEdit1).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.selectAnimationPopupMenu).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit5).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.popupMenu1).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.popupMenu2).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemMemoEdit1).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit3).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)this.repositoryItemTextEdit4).EndInit();
            this.ResumeLayout(false);
        }

        private void OnApplicationIdle(object sender, global::System.EventArgs e)
        {
            this.commandManager.UpdateAll(sender, e);
        }
    }
}
