/*
 * Defines a box-shaped object type with length, width and height parameters and three rate
 * parameters. The dimension properties read and write slots 0 to 2 of Djo. The property grid edits
 * them through private getter and setter delegates, and CreateInstance produces a BoxInstance
 * bound to this definition. Parameters 3 to 5 are always read-only, and parameter 0 becomes
 * read-only when CwC.Cws is a LockedParameter.
 */
using System.Reflection;

namespace Shapes
{
    //! \~English  @brief このクラスは、長さ・幅・高さを持つ箱型オブジェクトを定義します。
    //! \~ \brief このクラスは、長さ・幅・高さを持つ箱型オブジェクトを定義します。
    public class BoxObject : App.Validation.ObjectBase
    {
        public BoxObject(string y, bool z, bool aa) : base(y, z, aa)
        {
            // Registers six parameters in this order, each with a default and a message: the
            // dimensions default to 1.0 and the rates to 0.0.
            this.A("Length", 1.0, ModelDefinitions.ErrorMessages.hR());
            this.A("Width", 1.0, ModelDefinitions.ErrorMessages.hS());
            this.A("Height", 1.0, ModelDefinitions.ErrorMessages.hQ());
            this.A("Length.Rate", 0.0, ModelDefinitions.ErrorMessages.hr());
            this.A("Width.Rate", 0.0, ModelDefinitions.ErrorMessages.hs());
            this.A("Height.Rate", 0.0, ModelDefinitions.ErrorMessages.hq());
        }

        //! \~English  @brief このオブジェクトの長さの値を、現在のスキーマ単位の実行時で取得または設定します。
        //! \~ \brief このオブジェクトの長さの値を、現在のスキーマ単位の実行時で取得または設定します。
        [System.Reflection.Obfuscation(Exclude = true)]
        public double Length
        {
            get
            {
                // Slot 0 of Djo holds the length; Width and Height use slots 1 and 2 the same way.
                return this.Djo[0];
            }
            set
            {
                this.Djo[0] = value;
            }
        }

        //! \~English  @brief このオブジェクトの幅の値を、現在のスキーマ単位の実行時で取得または設定します。
        //! \~ \brief このオブジェクトの幅の値を、現在のスキーマ単位の実行時で取得または設定します。
        [System.Reflection.Obfuscation(Exclude = true)]
        public double Width
        {
            get
            {
                return this.Djo[1];
            }
            set
            {
                this.Djo[1] = value;
            }
        }

        //! \~English  @brief このオブジェクトの高さの値を、現在のスキーマ単位の実行時で取得または設定します。
        //! \~ \brief このオブジェクトの高さの値を、現在のスキーマ単位の実行時で取得または設定します。
        [System.Reflection.Obfuscation(Exclude = true)]
        public double Height
        {
            get
            {
                return this.Djo[2];
            }
            set
            {
                this.Djo[2] = value;
            }
        }

        //! \~English これはParameterIsReadOnly関数をオーバーライドします。
        //! \~ \brief これはParameterIsReadOnly関数をオーバーライドします。
        //! \param i これはパラメータの番号です。
        //! \returns boolを返します
        internal override bool ParameterIsReadOnly(int i)
        {
            // Parameter 0 is locked only when CwC and its Cws are both non-null and Cws is a
            // LockedParameter; otherwise it stays editable.
            if (i == 0 && this.CwC != null && this.CwC.Cws != null && this.CwC.Cws is x.LockedParameter)
            {
                return true;
            }
            // Indices 3 to 5 are read-only in every case, while indices 1 and 2 and any other
            // index stay editable.
            return i == 3 || i == 4 || i == 5;
        }

        //! \~English @brief CreateInstance関数をオーバーライドします。
        //! \~ \brief CreateInstance関数をオーバーライドします。
        //! \returns Harvesting.ModelItemを返します
        public override Harvesting.ModelItem CreateInstance(Numeric.Jw y)
        {
            // Each call creates a new BoxInstance tied to this definition and y.
            return new BoxInstance(this, y);
        }

        //! \~English GetGridObjectClassNameをオーバーライドします
        //! \~ \brief GetGridObjectClassNameをオーバーライドします
        //! \returns Stringを返します
        public override string GetGridObjectClassName()
        {
            return ModelDefinitions.ErrorMessages.ajb();
        }

        //! \~English GetGridObjectDescriptionをオーバーライドします
        //! \~ \brief GetGridObjectDescriptionをオーバーライドします
        //! \returns Stringを返します
        public override string GetGridObjectDescription()
        {
            return ModelDefinitions.ErrorMessages.ajB();
        }

        protected override int LastPropertyNumber
        {
            get
            {
                // Reports three fewer property numbers than the base class.
                return base.LastPropertyNumber - 3;
            }
        }

        //! \~English GetGridPropertyItemListをオーバーライドします
        //! \~ \brief GetGridPropertyItemListをオーバーライドします
        //! \param y これは、プロパティ グリッドに表示されるプロパティの一覧です。
        //! \param z これは、表示される要素のコンテキストです。
        //! \returns プロパティの一覧を返します
        public override global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList y, p.ElementContext z)
        {
            // The base items are added first, so the box's category and its three dimension items
            // follow them.
            base.GetGridPropertyItemList(y, z);
            EntityBehaviors.PropertyGridItem category = y.A(ModelDefinitions.ErrorMessages.df());
            // Each item shows the current value with a default of 1.0 and binds to private
            // accessors, so grid edits go through the Length, Width and Height setters into Djo.
            y.Add(new EntityBehaviors.PropertyGridItem(ModelDefinitions.ErrorMessages.ajd(), category, Length, 1.0, Dorvetec.PropertyGridFeel.none, ModelDefinitions.ErrorMessages.ajD(), new p.PropertyBinding<double>(GetLengthValue, SetLengthValue, null, null, null, null, null, null, null)));
            y.Add(new EntityBehaviors.PropertyGridItem(ModelDefinitions.ErrorMessages.aje(), category, Width, 1.0, Dorvetec.PropertyGridFeel.none, ModelDefinitions.ErrorMessages.ajE(), new p.PropertyBinding<double>(GetWidthValue, SetWidthValue, null, null, null, null, null, null, null)));
            y.Add(new EntityBehaviors.PropertyGridItem(ModelDefinitions.ErrorMessages.ajc(), category, Height, 1.0, Dorvetec.PropertyGridFeel.none, ModelDefinitions.ErrorMessages.ajC(), new p.PropertyBinding<double>(GetHeightValue, SetHeightValue, null, null, null, null, null, null, null)));
            return y;
        }

        //! \~English GetUnitTypeForParameterをオーバーライドします
        //! \~ \brief GetUnitTypeForParameterをオーバーライドします
        //! \param i これはパラメータの番号です。
        public override Dorvetec.DorvetecEnums.UnitType GetUnitTypeForParameter(int i)
        {
            // Indices 0 to 2 report Length units, and every other index defers to the base class.
            if (i == 0 || i == 1 || i == 2)
            {
                //! 長さ、幅、高さ
                return Dorvetec.DorvetecEnums.UnitType.Length;
            }
            return base.GetUnitTypeForParameter(i);
        }

        public override int IconIndex
        {
            get
            {
                // Constant icon index shared by every box object.
                return 4;
            }
        }

        private double GetLengthValue()
        {
            // These accessors back the property grid bindings and add no checks of their own.
            return this.Length;
        }

        private void SetLengthValue(double z)
        {
            this.Length = z;
        }

        private double GetWidthValue()
        {
            return this.Width;
        }

        private void SetWidthValue(double z)
        {
            this.Width = z;
        }

        private double GetHeightValue()
        {
            return this.Height;
        }

        private void SetHeightValue(double z)
        {
            this.Height = z;
        }
    }
}
