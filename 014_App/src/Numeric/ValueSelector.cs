/*
 * Keeps a textual reference path, resolves it against a location and reports the result. The
 * location is either a facility model set by SetContainer, or an attached object type set by
 * SetItem, in which case the type's owning facility model is used. Resolve parses the path and
 * runs it through PathResolver. It then passes the remaining segments to the subclass's
 * FindByName, which picks the final object from the context reached. GetPath rebuilds the text
 * from that object. Subclasses also supply a NameHarvester for candidate paths, and each Resolve
 * raises the Changed handlers.
 */
using AgentStatistics;
using System;
using System.ComponentModel;
using Licensing;
using s;
using EvaluationResult = App.Elements.ElementRunSpace;

namespace Numeric
{
    public abstract class ValueSelector
    {
        //! \~English  @brief 名前の変更を受けて参照文字列を更新するハンドラです。
        //! \~ \brief 名前の変更を受けて参照文字列を更新するハンドラです。
        private PropertyChangedEventHandler propertyChangedHandler;

        /// <summary>
        /// SetLocation leaves at most one of container and item set, and Container() prefers item.
        /// </summary>
        global::App.Facility.FacilityModel container;
        global::App.Facility.AttachedObjectType item;
        /// <summary>
        /// Raw path text; GetPath returns it only while no object is resolved.
        /// </summary>
        string path;
        object resolvedValue;
        /// <summary>
        /// Holds the compiled result of the last path resolution that got past the error checks, or
        /// ValueResolver.alX after a reset or an early failure.
        /// </summary>
        ValueResolver resolver;
        string errorMessage;
        EventHandler changed;
        protected abstract string GetName(object y);
        protected abstract object FindByName(ModelContext y, string z);
        protected abstract NameHarvester ReferenceHarvester { get; }
        public ValueSelector()
        {
            this.propertyChangedHandler = new PropertyChangedEventHandler(this.OnPropertyChanged);
        }

        //! \~English 参照元となるコンテナを取得します
        //! \~ \brief 参照元となるコンテナを取得します
        public global::App.Facility.FacilityModel Container()
        {
            // An attached object type resolves references inside its own facility model.
            if (item != null)
            {
                return item.Ctu as global::App.Facility.FacilityModel;
            }
            return container;
        }

        //! \~English  @brief この接続点のローカル空間を設定します。
        //! \~ \brief この接続点のローカル空間を設定します。
        //! \~English  @param y はローカル空間です。
        //! \~ \param y はローカル空間です。
        public void SetContainer(global::App.Facility.FacilityModel y)
        {
            this.SetLocation(y, null);
        }

        //! \~English  @brief この接続点のローカル ノードを設定します。
        //! \~ \brief この接続点のローカル ノードを設定します。
        //! \~English  @param y は、この接続点のローカル ノードです。
        //! \~ \param y は、この接続点のローカル ノードです。
        public void SetItem(global::App.Facility.AttachedObjectType y)
        {
            this.SetLocation(null, y);
        }

        private void SetLocation(global::App.Facility.FacilityModel y, global::App.Facility.AttachedObjectType z)
        {
            // The path is read before anything is cleared, because GetPath rebuilds it from
            // resolvedValue; clearing first would lose the text of a resolved reference.
            string text = this.GetPath();
            container = y;
            item = z;
            path = null;
            resolvedValue = null;
            errorMessage = null;
            // The same text is resolved against the new location, so a name that was valid before
            // may now resolve differently or fail.
            this.SetPath(text);
        }

        //! \~English  @brief この接続点で解決されたオブジェクトを取得します。
        //! \~ \brief この接続点で解決されたオブジェクトを取得します。
        public object ResolvedValue()
        {
            return resolvedValue;
        }

        //! \~English  @brief この接続点のコンパイルされたパスを取得します。
        //! \~ \brief この接続点のコンパイルされたパスを取得します。
        public ValueResolver Localization()
        {
            return resolver;
        }

        public EvaluationResult EvaluateValue(global::App.Facility.ObjectRunSpace y)
        {
            // Evaluates the compiled path from the last Resolve against the run space y, using a
            // fresh evaluation context factory.
            return resolver.A(null, y, new ObjectRuntime.EvalContextFactory());
        }

        private void OnPropertyChanged(object y, PropertyChangedEventArgs z)
        {
            // When the property named by ModelObject.DFE changes, the path text is rebuilt, so it
            // carries the resolved object's current name.
            if (z.PropertyName == ModelObject.DFE)
            {
                path = this.GetPath();
            }
        }

        //! \~English  @brief この接続点に使用される値を取得します。
        //! \~ \brief この接続点に使用される値を取得します。
        //! \~English  @returns "null"、または "entityReference" または "entityReference.personalizedReference" のような完全修飾参照名が含まれます。
        //! \~ \returns "null"、または "entityReference" または "entityReference.personalizedReference" のような完全修飾参照名が含まれます。
        public string GetPath()
        {
            if (resolvedValue == null)
            {
                return path;
            }
            // The path is rebuilt from the resolver's prefix and the resolved object's current
            // name, joined with a dot: prefix Tank and name Level give Tank.Level. Empty text
            // falls back to null.
            string text = resolver.e();
            if (text == null)
            {
                text = string.Empty;
            }
            if (resolvedValue != null)
            {
                text = StringJoiner.A(new string[] { text, this.GetName(resolvedValue) }, ".");
            }
            if (string.IsNullOrEmpty(text))
            {
                text = "null";
            }
            return text;
        }

        //! \~English  @brief この接続点の参照名を設定し、解決します。
        //! \~ \brief この接続点の参照名を設定し、解決します。
        //! \~English  @param y は、この接続点の空または完全修飾参照名です。
        //! \~ \param y は、この接続点の空または完全修飾参照名です。
        public void SetPath(string y)
        {
            // Resolve runs at once, so setting a path always refreshes ResolvedValue and
            // ErrorMessage and raises Changed.
            path = y;
            resolver = ValueResolver.alX;
            this.Resolve();
        }

        /// <summary>
        /// Subclasses return false to list only the container's own names, without descending into
        /// child objects.
        /// </summary>
        protected virtual bool ShowChildrenInPossibleValues => true;

        //! 選択可能な参照名の一覧を返します
        //! \returns System.String[]型のオブジェクトを返します
        public string[] PossibleValues()
        {
            // Candidates come from the subclass harvester for the current Container().
            return this.ReferenceHarvester.HarvestNames(this.Container(), this.ShowChildrenInPossibleValues).ToArray();
        }

        //! \~English  @brief この接続点の参照文字列と解決結果をクリアします。
        //! \~ \brief この接続点の参照文字列と解決結果をクリアします。
        public void Reset()
        {
            // Unlike Resolve and ClearValue, Reset raises no Changed notification.
            path = null;
            errorMessage = null;
            resolvedValue = null;
            resolver = ValueResolver.alX;
        }

        //! \~English  @brief この接続点の参照文字列を検証し、オブジェクト参照を再コンパイルして変更を通知します。
        //! \~ \brief この接続点の参照文字列を検証し、オブジェクト参照を再コンパイルして変更を通知します。
        public void Resolve()
        {
            errorMessage = null;
            resolvedValue = null;
            resolver = ValueResolver.alX;
            // Empty text or the literal null means no reference: the selector stays unresolved and
            // records no error.
            if (string.IsNullOrEmpty(path) || Interop.ExtensionMatcher.A(path, "null"))
            {
                resolver = ValueResolver.alX;
            }
            else
            {
                ProcessSteps.PathParser.ParsedPath parsed = ProcessSteps.PathParser.A(path, null);
                // A parse error stops here and leaves the resolver at alX.
                if (parsed.a() != null)
                {
                    errorMessage = parsed.a();
                }
                else
                {
                    PathResolver.ResolveMode mode = PathResolver.ResolveMode.bLk;
                    PathResolver.ResolveResult result = PathResolver.A(parsed.A(), 0, this.Container(), mode);
                    // An error from path resolution is stored as it is.
                    if (result.bLh != null)
                    {
                        errorMessage = result.bLh;
                    }
                    else if (result.bLg.a().alx != null && result.bLg.a().alx is Curves.IndexedElement && result.bLg.a().alY == null)
                    {
                        errorMessage = string.Format(ModelDefinitions.ErrorMessages.Nr(), path);
                    }
                    else
                    {
                        // The resolver is stored before FindByName runs, because selectors such as
                        // ChildObjectSelector read it through Localization() inside FindByName.
                        resolver = result.bLg;
                        if (result.bLg.E() != null)
                        {
                            // FindByName receives the context reached and the path segments from
                            // index bLH to the last, joined by PathParser.A.
                            resolvedValue = this.FindByName(result.bLg.E(), ProcessSteps.PathParser.A(parsed.A(), result.bLH, parsed.A().Length - 1));
                        }
                        // When nothing is found, including when E() gives no context,
                        // resolvedValue stays null and the not-found message is recorded, while
                        // the resolver keeps the compiled path.
                        if (resolvedValue == null)
                        {
                            errorMessage = string.Format(ModelDefinitions.ErrorMessages.Nr(), path);
                        }
                    }
                }
            }
            // Changed is raised on every outcome, including errors and empty paths.
            this.RaiseChanged();
        }

        //! \~English  @brief この接続点の値が解決されているかどうかを取得します。
        //! \~ \brief この接続点の値が解決されているかどうかを取得します。
        public bool HasValue()
        {
            return resolvedValue != null;
        }

        //! \~English  @brief この接続点が無効な場合のエラー メッセージを取得します。
        //! \~ \brief この接続点が無効な場合のエラー メッセージを取得します。
        public string ErrorMessage()
        {
            return errorMessage;
        }

        protected void ClearValue()
        {
            // Only the resolved object is dropped; path, resolver and error message stay, so
            // GetPath then returns the stored raw text.
            resolvedValue = null;
            this.RaiseChanged();
        }

        private void RaiseChanged()
        {
            if (changed != null)
            {
                changed(this, EventArgs.Empty);
            }
        }

        //! \~English  @brief 値が変更されたときに通知するイベントを追加します。
        //! \~ \brief 値が変更されたときに通知するイベントを追加します。
        //! \~English  @param value は追加するイベント ハンドラです。
        //! \~ \param value は追加するイベント ハンドラです。
        public void AddChangedHandler(EventHandler y)
        {
            EventHandler eventHandler = changed;
            EventHandler comparand;
            // Lock-free update: the handler is combined with the current delegate, which is
            // swapped in only if no other thread changed it meanwhile; otherwise the loop retries
            // with the newer value.
            do
            {
                comparand = eventHandler;
                EventHandler value = (EventHandler)Delegate.Combine(comparand, y);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref changed, value, comparand);
            }
            while (eventHandler != comparand);
        }

        //! \~English  @brief 値が変更されたときに通知するイベントを削除します。
        //! \~ \brief 値が変更されたときに通知するイベントを削除します。
        //! \~English  @param value は削除するイベント ハンドラです。
        //! \~ \param value は削除するイベント ハンドラです。
        public void RemoveChangedHandler(EventHandler y)
        {
            EventHandler eventHandler = changed;
            EventHandler comparand;
            // The same compare-and-swap loop removes the handler instead of combining it. Removing
            // a handler that is not present leaves the list as it was.
            do
            {
                comparand = eventHandler;
                EventHandler value = (EventHandler)Delegate.Remove(comparand, y);
                eventHandler = System.Threading.Interlocked.CompareExchange(ref changed, value, comparand);
            }
            while (eventHandler != comparand);
        }
    }
}
