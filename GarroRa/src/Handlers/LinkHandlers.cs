/*
 * Holds a list of link nodes that form a tree through ParentId. Commands return the list, replace
 * it, or build a readable path for one node. The path lists node names from the top ancestor down,
 * joined by the command's separator and prefixed by a title chosen from the first character of the
 * link id.
 */
using System;
using System.Collections.Generic;
using NY.Common.Bus;
using NY.Common.Extensions;
using BraroRia.Models;
using GarroRa.Commands.Links;

namespace GarroRa.Handlers
{
    class LinkHandlers :
        ICommandHandler<GetLinksCommand>,
        ICommandHandler<GetLinkPathStringCommand>,
        ICommandHandler<SetLinksCommand>
    {
        /// <summary>
        /// Replaced wholesale by SetLinksCommand; GetLinksCommand hands out this same list object.
        /// </summary>
        private List<LinkNodeModel> _links = new List<LinkNodeModel>();

        public LinkHandlers(List<LinkNodeModel> links)
        {
            _links = links;
        }

        public void Handle(GetLinksCommand command)
        {
            command.ReturnLinks = _links;
        }
        /// <summary>
        /// Recursively collects names from the top ancestor down to the node. For example, for "B"
        /// whose parent is "A", it gives [A, B]. A ParentId that matches no node ends the chain
        /// there. The result is null when the id is not found or the list is null. The ParentId
        /// chain must end, since each level adds a recursive call.
        /// </summary>
        private List<string> GetLinkFullPath(string id)
        {
            var node = _links?.Find(m => m.Id == id);
            if (node != null)
            {
                var paths = new List<string>();
                if (!string.IsNullOrEmpty(node.ParentId))
                {
                    var parentPaths = GetLinkFullPath(node.ParentId);
                    if (parentPaths != null)
                    {
                        paths.AddRange(parentPaths);
                    }
                }
                paths.Add(node.Name);
                return paths;
            }
            return null;
        }
        /// <summary>
        /// An empty id throws; an unknown id leaves ReturnPathString unset. Example: an id starting
        /// with 'b' whose path is [X, Y] and a separator "/" gives the acceptance-conclusion title
        /// followed by ":X/Y". Other first letters give ":X/Y".
        /// </summary>
        public void Handle(GetLinkPathStringCommand command)
        {
            if (string.IsNullOrEmpty(command.LinkId))
            {
                throw new ArgumentNullException(nameof(command.LinkId));
            }
            var paths = GetLinkFullPath(command.LinkId);
            if (paths != null)
            {
                string title;
                switch (command.LinkId[0])
                {
                    case 'a':
                        title = "工程概况";
                        break;
                    case 'b':
                        title = "验收结论";
                        break;
                    case 'd':
                        title = "分部信息";
                        break;
                    case 'e':
                        title = "其他设置";
                        break;
                    case 'f':
                        title = "签字图片";
                        break;
                    default:
                        title = string.Empty;
                        break;
                }
                command.ReturnPathString = title + ":" + string.Join(command.SplitChar, paths.ToArray());
            }
        }

        public void Handle(SetLinksCommand command)
        {
            _links = command.Links;
        }
    }
}
