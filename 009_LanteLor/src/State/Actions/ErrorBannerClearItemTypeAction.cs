/*
 * Redux action carrying a System.Type, passed to the constructor and still publicly settable
 * afterwards.
 */
using System;
using Redux;

namespace LanteLor.State.Actions
{
    public class ErrorBannerClearItemTypeAction : IAction
    {
        public Type ItemType { get; set; }

        public ErrorBannerClearItemTypeAction(Type itemType)
        {
            ItemType = itemType;
        }
    }
}
