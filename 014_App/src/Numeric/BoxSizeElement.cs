using Harvesting;
using s;
using EvaluationResult = App.Elements.ElementRunSpace;
using ModelValue = App.Model.StateRunSpace;

namespace Numeric
{
    //! \~ \brief このクラスは、ロジックによる参照用に、エンティティのサイズの計算プロパティ ビューを提供します。
    public class BoxSizeElement : Factories.ValueElement<BoxSize, BoxSizeHandler>
    {
        internal BoxSizeElement(ModelItem z, EvaluationResult aa) : base(z, aa)
        {
            // Runs ab() once the base class has been set up.
            this.ab();
        }

        //! \~English  @brief 定義からサイズを設定します。
        //! \~ \brief 定義からサイズを設定します。
        //! \~English  @param y はサイズの定義です。
        //! \~ \param y はサイズの定義です。
        public void SetFromDefinition(ProcessSteps.SizeDefinition y)
        {
            this.SetDimensions(y.aPl, y.aPM, y.aPm);
        }

        //! \~English  @brief このエンティティの長さ・幅・高さを設定します。
        //! \~ \brief このエンティティの長さ・幅・高さを設定します。
        //! \~English  @param y は新しい長さの値です。
        //! \~English  @param z は新しい幅の値です。
        //! \~English  @param aa は新しい高さの値です。
        //! \~ \param y は新しい長さの値です。
        //! \~ \param z は新しい幅の値です。
        //! \~ \param aa は新しい高さの値です。
        public void SetDimensions(double y, double z, double aa)
        {
            // Called before the change check, so it runs even when the values are equal.
            CwR.r().d();
            // Nothing happens unless at least one side differs, so no event fires for equal
            // values.
            if (this.DOB.GetLength() != y || this.DOB.GetWidth() != z || this.DOB.GetHeight() != aa)
            {
                // Listeners are told about the new size before it is stored, and DnX is raised
                // afterwards.
                this.NotifySizeChanging(y, z, aa);
                this.DOB.SetLength(y);
                this.DOB.SetWidth(z);
                this.DOB.SetHeight(aa);
                this.A(ModelValue.ChangeKind.DnX, -1);
            }
        }

        //! \~English  @brief このエンティティの長さを取得します。
        //! \~ \brief このエンティティの長さを取得します。
        public double GetLength()
        {
            return this.DOB.GetLength();
        }

        //! \~English  @brief このエンティティの長さを設定します。
        //! \~ \brief このエンティティの長さを設定します。
        //! \~English  @param value は、このエンティティの新しい長さの値です。
        //! \~ \param value は、このエンティティの新しい長さの値です。
        public void SetLengthValue(double y)
        {
            CwR.r().d();
            if (y != this.DOB.GetLength())
            {
                this.NotifySizeChanging(y, this.DOB.GetWidth(), this.DOB.GetHeight());
                this.DOB.SetLength(y);
                this.A(ModelValue.ChangeKind.DnX, -1);
            }
        }

        //! \~English  @brief このエンティティの幅を取得します。
        //! \~ \brief このエンティティの幅を取得します。
        public double GetWidth()
        {
            return this.DOB.GetWidth();
        }

        //! \~English  @brief このエンティティの幅を設定します。
        //! \~ \brief このエンティティの幅を設定します。
        //! \~English  @param value は、このエンティティの新しい幅の値です。
        //! \~ \param value は、このエンティティの新しい幅の値です。
        public void SetWidthValue(double y)
        {
            CwR.r().d();
            if (y != this.DOB.GetWidth())
            {
                this.NotifySizeChanging(this.DOB.GetLength(), y, this.DOB.GetHeight());
                this.DOB.SetWidth(y);
                this.A(ModelValue.ChangeKind.DnX, -1);
            }
        }

        //! \~English  @brief このエンティティの高さを取得します。
        //! \~ \brief このエンティティの高さを取得します。
        public double GetHeight()
        {
            return this.DOB.GetHeight();
        }

        //! \~English  @brief このエンティティの高さを設定します。
        //! \~ \brief このエンティティの高さを設定します。
        //! \~English  @param value は、このエンティティの新しい高さの値です。
        //! \~ \param value は、このエンティティの新しい高さの値です。
        public void SetHeightValue(double y)
        {
            CwR.r().d();
            if (y != this.DOB.GetHeight())
            {
                this.NotifySizeChanging(this.DOB.GetLength(), this.DOB.GetWidth(), y);
                this.DOB.SetHeight(y);
                this.A(ModelValue.ChangeKind.DnX, -1);
            }
        }

        //! \~English  @brief 現在のサイズの体積を取得します。
        //! \~ \brief 現在のサイズの体積を取得します。
        //! \~English  @returns 現在のサイズ ベクトルの体積。
        //! \~ \returns 現在のサイズ ベクトルの体積。
        public double GetVolume()
        {
            return this.DOB.GetVolume();
        }

        public override object TableValue(Statistics.IStatisticsSettings y)
        {
            // The table value is the volume, e.g. 2 by 3 by 4 gives 24.
            return this.DOB.GetVolume();
        }

        //! \~English  @brief このプロパティビューのテーブル値を設定します。
        //! \~ \brief このプロパティビューのテーブル値を設定します。
        //! \~English  @param value は新しい体積です。長さと幅を保ったまま高さを調整します。
        //! \~ \param value は新しい体積です。長さと幅を保ったまま高さを調整します。
        public override void SetTableValue(object y, Statistics.IStatisticsSettings z)
        {
            // Sets the volume by height only, and raises no change notification.
            this.DOB.SetVolume((double)y);
        }

        private void NotifySizeChanging(double y, double z, double aa)
        {
            global::App.Facility.ObjectRunSpace wo = this.Q() as global::App.Facility.ObjectRunSpace;
            if (wo != null)
            {
                wo.NotifySizeChanging(y, z, aa);
            }
        }
        protected override void NotifyRunSpaceSubscribersOfChangeCore(ModelValue.ChangeKind y, int z, ModelValue.ChangeContext aa)
        {
            // Only DnV makes the destination receive NotifySizeChanged; every kind is passed on to
            // the base.
            if (y == ModelValue.ChangeKind.DnV)
            {
                (this.Q() as global::App.Facility.ObjectRunSpace)?.NotifySizeChanged(this);
            }
            base.NotifyRunSpaceSubscribersOfChangeCore(y, z, aa);
        }
    }
}
