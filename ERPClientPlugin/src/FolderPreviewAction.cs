/*
 * Holds one entry for the folder preview: a name, the delegate that performs it, optional
 * predicates for its enabled and visible state, and optional nested actions. The public
 * constructor builds a normal entry. The private constructor is used only by Separator, which
 * returns a new instance on each read with IsSeparator true and every other member left at its
 * default. Only ChildActions has a public setter, so the name, delegate and predicates are fixed
 * once the entry is built, while nested actions may be attached afterwards.
 */
using System;
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Basic FolderPreviewAction implementation.
    /// </summary>
    public class FolderPreviewAction : IFolderPreviewAction
    {
        private bool isSeparator;
        private string name;
        private Action<IFolderPreviewActionParameter> performAction;
        /// <summary>
        /// Null until assigned through the public ChildActions setter; neither constructor sets it.
        /// </summary>
        private IEnumerable<IFolderPreviewAction> childActions;
        /// <summary>
        /// Stored exactly as passed, so IsEnabled returns null when no predicate was given.
        /// </summary>
        private Func<IFolderPreviewActionParameter, bool> isEnabledFunc;
        /// <summary>
        /// Like the enabled predicate, this stays null when the constructor gets none.
        /// </summary>
        private Func<IFolderPreviewActionParameter, bool> isVisibleFunc;

        /// <summary>
        /// Creates an action for the folder preview.
        /// </summary>
        /// <param name="name">The action name.</param>
        /// <param name="performAction">The method that performs the action.</param>
        public FolderPreviewAction(string name, Action<IFolderPreviewActionParameter> performAction,
            Func<IFolderPreviewActionParameter, bool> isEnabled = null,
            Func<IFolderPreviewActionParameter, bool> isVisible = null)
        {
            Name = name;
            PerformAction = performAction;
            IsEnabled = isEnabled;
            IsVisible = isVisible;
        }

        /// <summary>
        /// Leaves every field at its default, so a separator has a null name and a null delegate.
        /// </summary>
        private FolderPreviewAction()
        {
        }

        /// <summary>
        /// A separator between two actions.
        /// </summary>
        public static FolderPreviewAction Separator => new FolderPreviewAction {IsSeparator = true};

        /// <inheritdoc />
        public bool IsSeparator { get => isSeparator; private set => isSeparator = value; }

        /// <inheritdoc />
        public string Name { get => name; private set => name = value; }

        /// <inheritdoc />
        public Action<IFolderPreviewActionParameter> PerformAction { get => performAction; private set => performAction = value; }

        /// <inheritdoc />
        public IEnumerable<IFolderPreviewAction> ChildActions { get => childActions; set => childActions = value; }
        
        /// <inheritdoc />
        public Func<IFolderPreviewActionParameter, bool> IsEnabled { get => isEnabledFunc; private set => isEnabledFunc = value; }

        /// <inheritdoc />
        public Func<IFolderPreviewActionParameter, bool> IsVisible { get => isVisibleFunc; private set => isVisibleFunc = value; }
    }
}
