/*
 * Lists the facility's token definitions and drives a nested token-state list, so the tokens and
 * the states of the selected token act as one editor. Selecting a token refreshes the
 * TokenStateView. Selecting a state variable selects its owning token and then the state's row.
 * Adding, removing and pasting go through undoable commands queued on the project context. Copy,
 * cut and paste exchange XML fragments through the session payload and are routed to the states
 * view whenever a state variable is the controller's current object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Commands;
using App.Facility;
using App.ListViews;
using App.Memory;
using App.Model;
using App.Support2;
using App.Tokens;
using Commands;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;

namespace App.ViewStates
{
    internal class ObjectTokenView : ListViewBase<IItemDescriptor>
    {
        /// <summary>
        /// Descriptor list over the facility's token collection, built once in the constructor and
        /// served as the view's items.
        /// </summary>
        public readonly BindingList<IItemDescriptor> items;
        private ExperimentRunner _project;
        /// <summary>
        /// Created on first access through TokenStates and reused afterwards.
        /// </summary>
        private TokenStateView _tokenStatesView;

        protected override IBindingList ListViewItemsCore => items;

        public override List<string> AdditionalFieldNames => new List<string> { "Description" };

        public ObjectTokenView(ProjectController controller, ExperimentRunner project) : base(controller)
        {
            _project = project;
            items = new DescriptorBindingList(controller, _project.GetFacility(), new IBindingList[] { _project.GetFacility().GetTokens() });
        }

        protected override PropertyGridContext ObjectSelectionContext => _project.GetFacility();

        /// <summary>
        /// Renaming needs an item that supports ownership checks and is owned by the facility
        /// context.
        /// </summary>
        public override bool CanRenameItem(IItemDescriptor item)
        {
            return item.Item is IOwnershipCheck && (item.Item as IOwnershipCheck).IsOwnedBy(ObjectSelectionContext);
        }

        public TokenStateView TokenStates
        {
            get
            {
                if (_tokenStatesView == null)
                {
                    _tokenStatesView = new TokenStateView(Controller, _project);
                }

                return _tokenStatesView;
            }
        }

        public override void SelectItem(IItemDescriptor entry)
        {
            // Focus the user interface on the selected item.
            bool materialTextSelected = false;
            // The flag is true when the token is not owned by the facility context; TokenStateView
            // then uses the facility rather than the token as its selection context. A null entry
            // clears the states list.
            if (entry != null && entry.Item is IOwnershipCheck)
            {
                materialTextSelected = !(entry.Item as IOwnershipCheck).IsOwnedBy(ObjectSelectionContext);
            }

            TokenStates.SetSelectedToken(entry, materialTextSelected);

            base.SelectItem(entry);
        }

        public override string Description => LocalizedStrings.TokenViewDescription();

        protected override string XmlViewStateElementName => "Tokens";

        private ExportSettings Settings => Controller.GetEngine();

        /// <summary>
        /// Creates the token from the facility's token list, queues an undoable add for it, and
        /// records an "AddToken" feature start with the usage tracker taken from the engine
        /// settings.
        /// </summary>
        public void AddToken()
        {
            TokenDefinition newToken = _project.GetFacility().GetTokens().AddNew();

            GetController().GetProjectContext().Commands.Enqueue(new AddTokenCommand(_project.GetFacility(), newToken), null, null);

            Settings.GetUsageTracker().FeatureStart("AddToken");
        }

        public void RemoveToken()
        {
            // Nothing is removed without an active item, and only a token owned by the selection
            // context is queued for removal.
            if (ActiveItem != null)
            {
                TokenDefinition token = ActiveItem.Item as TokenDefinition;
                if (token.IsOwnedBy(SelectionContext))
                {
                    GetController().GetProjectContext().Commands.Enqueue(new RemoveTokenCommand(_project, token));
                }
            }
        }

        /// <summary>
        /// Returns false while no items grid exists. A state variable counts as owned when any
        /// listed token contains it; all other objects go to the base check.
        /// </summary>
        public override bool OwnsObject(object itemToCheck)
        {
            if (GetItemsGrid() == null)
            {
                return false;
            }

            StateVariable2 state = itemToCheck as StateVariable2;
            if (state != null)
            {
                foreach (IItemDescriptor item in items)
                {
                    TokenDefinition token = item.Item as TokenDefinition;
                    if (token != null && token.GetStates().Contains(state))
                    {
                        return true;
                    }
                }
            }
            return base.OwnsObject(itemToCheck);
        }

        /// <summary>
        /// For a state variable, finds the token whose states contain it and selects that token,
        /// which refreshes TokenStates. It then selects each states-list row that wraps that exact
        /// state object and returns true. Other objects go to the base class.
        /// </summary>
        public override bool SelectObject(object item, string propertyToFocusOn)
        {
            StateVariable2 state = item as StateVariable2;
            if (state != null)
            {
                foreach (IItemDescriptor descriptor in items)
                {
                    TokenDefinition token = descriptor.Item as TokenDefinition;
                    if (token != null && token.GetStates().Contains(state))
                    {
                        base.SelectObject(token, null);
                        SelectItem(token);
                        foreach (object listItem in TokenStates.ListViewItems)
                        {
                            DescriptorBindingList.Entry entry = listItem as DescriptorBindingList.Entry;
                            if (entry != null && entry.Item == (object)state)
                            {
                                TokenStates.SelectItem(entry);
                            }
                        }
                        return true;
                    }
                }
            }

            return base.SelectObject(item, propertyToFocusOn);
        }

        /// <summary>
        /// Copy, cut and paste switch to the token states view whenever the controller's current
        /// object is a state variable.
        /// </summary>
        private bool AreTokenStatesFocused => Controller.GetCurrentObject() is StateVariable2;

        public bool CanCopy
        {
            get
            {
                // With states focused, copying is allowed exactly when the states view could
                // remove its active state; otherwise it needs an active token owned by the
                // selection context.
                if (AreTokenStatesFocused)
                {
                    return TokenStates.CanRemoveTokenState;
                }

                if (ActiveItem != null)
                {
                    TokenDefinition token = ActiveItem.Item as TokenDefinition;
                    if (token != null && token.IsOwnedBy(SelectionContext))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Passes EnqueueRemove, so a removal of the token is queued after it is written; Cut
        /// passes no follow-up action.
        /// </summary>
        public void Copy(ISessionProvider session)
        {
            if (AreTokenStatesFocused)
            {
                TokenStates.CopyTokenStates(session);
                return;
            }

            WriteToSession(session, EnqueueRemove);
        }

        public bool CanPaste
        {
            get
            {
                if (AreTokenStatesFocused)
                {
                    // With states focused, pasting needs an active row in the states view;
                    // otherwise any active item allows it.
                    return TokenStates.HasToken;
                }

                return ActiveItem != null;
            }
        }

        public void Cut(ISessionProvider session)
        {
            if (AreTokenStatesFocused)
            {
                TokenStates.CutTokenStates(session);
                return;
            }

            WriteToSession(session, null);
        }

        /// <summary>
        /// Serializes the active token to an XML fragment string and stores it in the session
        /// payload, and only then runs afterWrite with the token. Nothing happens without an active
        /// TokenDefinition.
        /// </summary>
        private void WriteToSession(ISessionProvider session, Action<TokenDefinition> afterWrite)
        {
            if (ActiveItem != null)
            {
                TokenDefinition token = ActiveItem.Item as TokenDefinition;
                if (token != null)
                {
                    using (StringWriter elementText = new StringWriter())
                    {
                        using (XmlWriter writer = XmlWriter.Create(elementText, XmlSettings.FragmentWriterSettings))
                        {
                            token.WriteXml(writer, null);
                        }

                        using (IClipboardPayload payload = session.GetSession())
                        {
                            payload.SetString(elementText.ToString());
                        }
                    }

                    if (afterWrite != null)
                    {
                        afterWrite(token);
                    }
                }
            }
        }

        /// <summary>
        /// The payload is read and disposed before parsing. The XML is first tried as a whole token
        /// definition. If that yields null, it is read as a state for the active item, which is
        /// null when that item is not a token. Only a non-null result is queued.
        /// </summary>
        public void PasteFromClipboard(ISessionProvider session, LoadContext focusData)
        {
            string textElement;
            using (IClipboardPayload payload = session.GetSession())
            {
                textElement = payload.GetString();
            }

            if (textElement != null)
            {
                try
                {
                    using (StringReader stringReader = new StringReader(textElement))
                    {
                        using (XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                        {
                            xmlReader.MoveToContent();
                            TokenDefinition token = TokenDefinition.ReadNewFromXml(xmlReader, focusData, _project.GetFacility());
                            if (token != null)
                            {
                                GetController().GetProjectContext().Commands.Enqueue(new AddTokenCommand(_project.GetFacility(), token), null, null);
                            }
                            else
                            {
                                StateVariable2 state = StateVariable2.ReadState(xmlReader, focusData, ActiveItem as TokenDefinition);
                                if (state != null)
                                {
                                    GetController().GetProjectContext().Commands.Enqueue(new TokenStateView.AddTokenStateCommand(ActiveItem as TokenDefinition, state), null, null);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are traced with message and stack trace and not rethrown; nothing
                    // is queued when reading fails.
                    System.Diagnostics.Trace.TraceError("Exception pasting into tokens view. Message " + e.Message + ", Stack trace: " + e.StackTrace);
                }
            }
        }

        private void EnqueueRemove(TokenDefinition token)
        {
            GetController().GetProjectContext().Commands.Enqueue(new RemoveTokenCommand(_project, token));
        }

        /// <summary>
        /// Undoable add: Do appends the token to the facility's token list, Undo removes it, and
        /// ToString builds the localized undo text from the token and facility names.
        /// </summary>
        private class AddTokenCommand : IUndoableAction
        {
            private FacilityModel _facility;
            private TokenDefinition _token;

            public AddTokenCommand(FacilityModel facility, TokenDefinition token)
            {
                _facility = facility;
                _token = token;
            }

            public void Do()
            {
                _facility.GetTokens().Add(_token);
            }

            public void Undo()
            {
                _facility.GetTokens().Remove(_token);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddToken(), _token.Name, _facility.Name);
            }
        }

        private class RemoveTokenCommand : IUndoableAction
        {
            private ExperimentRunner _project;
            private TokenDefinition _token;
            /// <summary>
            /// Stays -1 until Do runs; Do records where the token stood so that Undo can reinsert
            /// it there.
            /// </summary>
            private int _index = -1;

            public RemoveTokenCommand(ExperimentRunner project, TokenDefinition token)
            {
                _project = project;
                _token = token;
            }

            /// <summary>
            /// Example: with tokens A, B, C, removing B stores index 1, and Undo inserts B back at
            /// 1, restoring A, B, C.
            /// </summary>
            public void Do()
            {
                _index = _project.GetFacility().GetTokens().IndexOf(_token);
                _project.GetFacility().GetTokens().RemoveAt(_index);
            }

            public void Undo()
            {
                _project.GetFacility().GetTokens().Insert(_index, _token);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveToken(), _token.Name, _project.Name);
            }
        }
    }
}
