/*
 * Turns an XML document of commonSA:Object elements into a tree of ParameterMenu objects. GetMenu
 * scans the objects in document order to pick a FUNCTION object's menu root node, root id and
 * caption. It also looks for a FUNCTIONGROUP object with the same name to supply an optional
 * wrapping group menu. MenuBuilderForSCL then walks the chosen root recursively, creating one
 * ParameterMenu per non-comment child with its name, caption, parent and linked parameter.
 * Captions and ids come from the ResourceManager when one is given and it has the key; otherwise
 * the raw attribute text is used.
 */
using System;
using System.Xml;
using System.Collections;
using System.Resources;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;


namespace PST
{
    /// <summary>
    /// Has no fields, so one instance can build menus from any number of documents.
    /// </summary>
    public class MenuBuilder
    {
        public MenuBuilder()
        {
        }

        /// <summary>
        /// Returns null only for a null document. If no menu root is found, it returns a menu named
        /// "unknown" with no submenus and whatever caption was found. When IsMenuItemMovedDown is
        /// set, the result is a group menu holding the function menu as its only child.
        /// </summary>
        public IParameterMenu GetMenu(XmlDocument xmlDocument, ResourceManager resourceManager)
        {

            //Declaring variables
            XmlNode menuRootNode = null;
            string firstMenuID = "unknown";
            string menuRootReferenceName = "";

            string groupMenuRootReferenceName = "";

            string captionForFirstMenuItem = "";

            string captionForGroupMenuItem = "";

            // The first two flags end the search for their part. IsMenuItemMovedDown asks for the
            // group wrapper and is set only in the two cases where the whole commonSA:Menu becomes
            // the root.
            bool hasFistTopMenu = false;

            bool hasFistGroupMenu = false;

            bool IsMenuItemMovedDown = false;

            //Check the XML which is passed; this is used when no XML is available to set the 
            //objects via the get / set methods.
            if (xmlDocument == null)
            {
                return null;
            }

            // Get First Menu and Group Menu
            foreach (XmlNode objectNode in xmlDocument.GetElementsByTagName("commonSA:Object"))
            {
                // Scanning stops once both the function menu and its group are settled.
                if ((hasFistTopMenu) && (hasFistGroupMenu)) break;

                // Until settled, every FUNCTION object is processed, so a later one can overwrite
                // the reference name, caption, root node and id found earlier.
                if (!hasFistTopMenu)
                {
                    // The type attribute is read outside any try, so a commonSA:Object without it
                    // throws out of GetMenu.
                    if (String.Compare(objectNode.Attributes["type"].Value, "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Children are handled in document order, so commonSA:Name must precede
                        // commonSA:Menu. Otherwise the menu is compared against the empty default
                        // or an earlier function's name.
                        foreach (XmlNode objectChild in objectNode.ChildNodes)
                        {
                            if (objectChild.NodeType != XmlNodeType.Comment)
                            {
                                if (objectChild.Name.Equals("commonSA:Name"))
                                {
                                    try
                                    {
                                        menuRootReferenceName = (objectChild.InnerText).ToUpperInvariant();
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (objectChild.Name.Equals("commonSA:Node"))
                                {
                                    try
                                    {
                                        if (objectChild.Attributes["descId"] != null)
                                        {
                                            // descId comes first: its resource string if there is
                                            // one, else the raw descId text.
                                            if ((resourceManager != null) && (resourceManager.GetString(objectChild.Attributes["descId"].Value, null) != null)) captionForFirstMenuItem = resourceManager.GetString(objectChild.Attributes["descId"].Value, null);
                                            else captionForFirstMenuItem = objectChild.Attributes["descId"].Value;
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        // Only when descId gave nothing does id fill the caption,
                                        // in the same way. An exception, such as a missing id,
                                        // leaves the caption empty.
                                        if ((captionForFirstMenuItem == null) || (captionForFirstMenuItem == ""))
                                        {
                                            if ((resourceManager != null) && (resourceManager.GetString(objectChild.Attributes["id"].Value, null) != null))
                                                captionForFirstMenuItem = resourceManager.GetString(objectChild.Attributes["id"].Value, null);
                                            else
                                                captionForFirstMenuItem = objectChild.Attributes["id"].Value;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (objectChild.Name.Equals("commonSA:Menu"))
                                {
                                    // Every branch below ends in break, so only the first
                                    // non-comment child of commonSA:Menu is examined.
                                    foreach (XmlNode innerChild in objectChild.ChildNodes)
                                    {
                                        if (innerChild.NodeType != XmlNodeType.Comment)
                                        {
                                            // Case 1: the first menu entry itself carries the
                                            // function's name, and its children become the menu
                                            // items. A first child without a name attribute throws
                                            // out of GetMenu.
                                            if (String.Compare(innerChild.Attributes["name"].Value, menuRootReferenceName, true) == 0)
                                            {

                                                // The first menu item has no submenu
                                                menuRootNode = innerChild;

                                                // set the first menu id
                                                if ((resourceManager != null) && (resourceManager.GetString(innerChild.Attributes["id"].Value, null) != null))
                                                    firstMenuID = resourceManager.GetString(innerChild.Attributes["id"].Value, null);
                                                else
                                                    firstMenuID = innerChild.Attributes["id"].Value;

                                                // The search counts as settled only when the
                                                // commonSA:Menu element's own id equals the function
                                                // name; otherwise later FUNCTION objects are still
                                                // examined.
                                                if (String.Compare(menuRootReferenceName, objectChild.Attributes["id"].Value, true) == 0)
                                                {
                                                    hasFistTopMenu = true;
                                                }

                                                break;
                                            }
                                            else if (innerChild.HasChildNodes)
                                            {
                                                // Case 2: the entry's first non-comment child
                                                // carries the function's name, and that child's
                                                // children become the items.
                                                XmlNode testNode = this.GetFirstNonCommentChildNode(innerChild);
                                                if ((testNode != null) && (testNode.Attributes != null) && (testNode.Attributes["name"] != null) && (String.Compare(testNode.Attributes["name"].Value, menuRootReferenceName, true) == 0))
                                                {

                                                    // The first menu item has a submenu, this submenu's name is the one which is referenced in the top node
                                                    menuRootNode = testNode;

                                                    // set the first menu id
                                                    if ((resourceManager != null) && (resourceManager.GetString(testNode.Attributes["id"].Value, null) != null))
                                                        firstMenuID = resourceManager.GetString(testNode.Attributes["id"].Value, null);
                                                    else
                                                        firstMenuID = testNode.Attributes["id"].Value;

                                                    if (String.Compare(menuRootReferenceName, objectChild.Attributes["id"].Value, true) == 0)
                                                    {
                                                        hasFistTopMenu = true;
                                                    }

                                                    break;
                                                }
                                                else if ((testNode != null) && (testNode.HasChildNodes))
                                                {
                                                    // Case 3: two levels of nesting without a name
                                                    // match. Both branches pick the first non-comment
                                                    // child of commonSA:Menu, which is the entry
                                                    // examined above, so its children become the items.
                                                    testNode = this.GetFirstNonCommentChildNode(testNode);
                                                    if (testNode.HasChildNodes)
                                                    {

                                                        // The first menu item has a submenu, this submenu's name is not the one which is referenced in the top node, leave it anonymys
                                                        menuRootNode = this.GetFirstNonCommentChildNode(objectChild);

                                                        // set the first menu id
                                                        if ((resourceManager != null) && (resourceManager.GetString(menuRootNode.Attributes["id"].Value, null) != null))
                                                            firstMenuID = resourceManager.GetString(menuRootNode.Attributes["id"].Value, null);
                                                        else
                                                            firstMenuID = menuRootNode.Attributes["id"].Value;

                                                        if (String.Compare(menuRootReferenceName, objectChild.Attributes["id"].Value, true) == 0)
                                                        {
                                                            hasFistTopMenu = true;
                                                        }

                                                        break;
                                                    }
                                                    else
                                                    {

                                                        // The first menu item has a submenu, this submenu's name is not the one which is referenced in the top node, leave it anonymys
                                                        menuRootNode = this.GetFirstNonCommentChildNode(objectChild);

                                                        // set the first menu id
                                                        if ((resourceManager != null) && (resourceManager.GetString(menuRootNode.Attributes["id"].Value, null) != null))
                                                            firstMenuID = resourceManager.GetString(menuRootNode.Attributes["id"].Value, null);
                                                        else
                                                            firstMenuID = menuRootNode.Attributes["id"].Value;

                                                        if (String.Compare(menuRootReferenceName, objectChild.Attributes["id"].Value, true) == 0)
                                                        {
                                                            hasFistTopMenu = true;
                                                        }

                                                        break;
                                                    }
                                                }
                                                else
                                                {

                                                    // Case 4: the entry's first child has no children.
                                                    // The whole commonSA:Menu becomes the root, and when
                                                    // settled the function menu is moved down under its
                                                    // group menu.
                                                    menuRootNode = objectChild;

                                                    // set the first menu id
                                                    if ((resourceManager != null) && (resourceManager.GetString(menuRootNode.Attributes["id"].Value, null) != null))
                                                        firstMenuID = resourceManager.GetString(menuRootNode.Attributes["id"].Value, null);
                                                    else
                                                        firstMenuID = menuRootNode.Attributes["id"].Value;

                                                    if (String.Compare(menuRootReferenceName, objectChild.Attributes["id"].Value, true) == 0)
                                                    {
                                                        hasFistTopMenu = true;
                                                        IsMenuItemMovedDown = true;
                                                    }

                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                // Case 5: the entry has no children, so the whole
                                                // commonSA:Menu is the root again. The resource
                                                // lookup uses the id of the object's first
                                                // non-comment child. The raw fallback is the
                                                // commonSA:Menu's id, and then its name.
                                                menuRootNode = objectChild;

                                                if ((resourceManager != null) && (this.GetFirstNonCommentChildNode(objectNode).Attributes["id"] != null) && (resourceManager.GetString(this.GetFirstNonCommentChildNode(objectNode).Attributes["id"].Value, null) != null))
                                                    firstMenuID = resourceManager.GetString(this.GetFirstNonCommentChildNode(objectNode).Attributes["id"].Value, null);
                                                else if (menuRootNode.Attributes["id"] != null)
                                                {
                                                    firstMenuID = menuRootNode.Attributes["id"].Value;
                                                }
                                                else
                                                {
                                                    firstMenuID = menuRootNode.Attributes["name"].Value;
                                                }

                                                if (String.Compare(menuRootReferenceName, objectChild.Attributes["id"].Value, true) == 0)
                                                {
                                                    hasFistTopMenu = true;
                                                    IsMenuItemMovedDown = true;
                                                }

                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //groupfunction
                if (!hasFistGroupMenu)
                {
                    if (String.Compare(objectNode.Attributes["type"].Value, "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        foreach (XmlNode objectChild in objectNode.ChildNodes)
                        {
                            if (objectChild.NodeType != XmlNodeType.Comment)
                            {
                                if (objectChild.Name.Equals("commonSA:Name"))
                                {
                                    try
                                    {
                                        // If the parent function and the parent function group having same referencename
                                        if (String.Compare(objectChild.InnerText, menuRootReferenceName, true) == 0)
                                        {
                                            // The first commonSA:Node among the group object's
                                            // children supplies the group menu's name and caption.
                                            // A missing name attribute sends control to the outer
                                            // catch, and the group stays unmatched.
                                            foreach (XmlNode innerChild in objectChild.ParentNode.ChildNodes)
                                            {
                                                if (innerChild.Name.Equals("commonSA:Node"))
                                                {

                                                    // get the commonSA:Node name in the parent functiongroup
                                                    groupMenuRootReferenceName = innerChild.Attributes["name"].Value;

                                                    try
                                                    {
                                                        if (innerChild.Attributes["descId"] != null)
                                                        {
                                                            if ((resourceManager != null) && (resourceManager.GetString(innerChild.Attributes["descId"].Value, null) != null))
                                                                captionForGroupMenuItem = resourceManager.GetString(innerChild.Attributes["descId"].Value, null);
                                                            else
                                                                captionForGroupMenuItem = innerChild.Attributes["descId"].Value;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }

                                                    try
                                                    {
                                                        if ((captionForGroupMenuItem == null) || (captionForGroupMenuItem == ""))
                                                        {
                                                            if ((resourceManager != null) && (resourceManager.GetString(innerChild.Attributes["id"].Value, null) != null))
                                                                captionForGroupMenuItem = resourceManager.GetString(innerChild.Attributes["id"].Value, null);
                                                            else
                                                                captionForGroupMenuItem = innerChild.Attributes["id"].Value;
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }

                                                    hasFistGroupMenu = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Create the ParameterMenu instance
            ParameterMenu menu = new ParameterMenu(firstMenuID);
            // The root's name is firstMenuID, which may be a resource string rather than the raw
            // id.
            menu.Caption = captionForFirstMenuItem;
            // Menu items are built from the children of menuRootNode, not from the node itself.
            if (menuRootNode != null)
            {
                MenuBuilderForSCL(menuRootNode, menu, resourceManager);
                menuRootNode = null;
            }

            // The group name stays empty if no FUNCTIONGROUP matched.
            if (IsMenuItemMovedDown)
            {
                ParameterMenu newMenu = new ParameterMenu(groupMenuRootReferenceName);
                newMenu.Caption = captionForGroupMenuItem;
                newMenu.addMenu(menu);

                return (newMenu);
            }

            return (menu);

        }

        /// <summary>
        /// Depth-first: each non-comment child becomes a submenu of menu, and its own children are
        /// built beneath it, so the tree follows the XML nesting. Each new menu is linked both
        /// ways, through Parent upward and through addMenu downward.
        /// </summary>
        private void MenuBuilderForSCL(XmlNode n, IParameterMenu menu, ResourceManager resourceManager)
        {

            foreach (XmlNode node in n.ChildNodes)
            {

                if (node.NodeType != XmlNodeType.Comment)
                {
                    bool isMenuItemNoLink = false;
                    bool isMenuHeader = false;
                    bool isLinkRequired = true;
                    // "menu_item_nolink" or "menu_header" means no link. Any other menuType keeps
                    // the link required. No menuType and no link attribute also means no link.
                    // Exceptions here, such as a node with no attribute collection, are swallowed
                    // and leave the link required.
                    try
                    {
                        #region MenuType Attribute check
                        if (node.Attributes["menuType"] != null)
                        {
                            if (node.Attributes["menuType"].Value.Equals("menu_item_nolink"))
                            {
                                isMenuHeader = false;
                                isMenuItemNoLink = true;
                                isLinkRequired = false;
                            }
                            else if (node.Attributes["menuType"].Value.Equals("menu_header"))
                            {
                                isMenuHeader = true;
                                isMenuItemNoLink = false;
                                isLinkRequired = false;
                            }
                        }
                        else if (node.Attributes["link"] == null)
                        {
                            isMenuHeader = false;
                            isMenuItemNoLink = true;
                            isLinkRequired = false;
                        }
                        #endregion
                    }
                    catch
                    {
                    }

                    ParameterMenu newMenu = null;

                    // name and id are read without checks, so a child missing either, or a
                    // non-element child, throws out of GetMenu.
                    newMenu = new ParameterMenu(node.Attributes["name"].Value);
                    if ((resourceManager != null) && (resourceManager.GetString(node.Attributes["id"].Value, null) != null))
                        newMenu.Caption = resourceManager.GetString(node.Attributes["id"].Value, null);
                    else
                        newMenu.Caption = node.Attributes["id"].Value;

                    if (newMenu.Caption == null)
                        newMenu.Caption = node.Attributes["name"].Value;
                    newMenu.Parent = menu;
                    if (((isMenuItemNoLink) || (isMenuHeader)))
                    {
                        newMenu.LinkedParameter = null;
                    }

                    // A node whose menuType is not one of the two known values must carry a link
                    // attribute, or this line throws.
                    if (isLinkRequired)
                        newMenu.LinkedParameter = node.Attributes["link"].Value;
                    ((ParameterMenu)menu).addMenu(newMenu);
                    if (node.HasChildNodes)
                    {
                        MenuBuilderForSCL(node, newMenu, resourceManager);
                    }
                }
            }
        }

        /// <summary>
        /// Skips only comments, so a text or whitespace node can be returned. Returns null when
        /// every child is a comment or there are none.
        /// </summary>
        private XmlNode GetFirstNonCommentChildNode(XmlNode node)
        {
            foreach (XmlNode innerNode in node)
            {
                if (innerNode.NodeType != XmlNodeType.Comment)
                {
                    return innerNode;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A menu tree node with a fixed name, an editable caption and linked parameter, a parent link
    /// and an ordered list of submenus.
    /// </summary>
    public class ParameterMenu : IParameterMenu
    {
        private String menuCaption = "";

        /// <summary>
        /// Submenus in the order addMenu received them.
        /// </summary>
        private ArrayList menuItems = new ArrayList();

        private String menuName = "";

        private string linkedParameter;

        private IParameterMenu parent;

        public ParameterMenu(String name)
        {
            this.menuName = name;
        }

        public void addMenu(IParameterMenu newMenu)
        {
            if (this.menuItems == null)
            {
                this.menuItems = new ArrayList();
            }
            menuItems.Add(newMenu);
        }

        /// <summary>
        /// Builds a new array on each call, so changing the returned array does not change the
        /// menu's list.
        /// </summary>
        public IParameterMenu[] Menus
        {
            get { return (IParameterMenu[])this.menuItems.ToArray(typeof(IParameterMenu)); }
        }

        public String Name
        {
            get
            {
                return menuName;
            }
        }

        public IParameterMenu Parent
        {
            get
            {
                try
                {
                    return this.parent;
                }
                catch
                {
                }
                return null;
            }
            set
            {
                this.parent = value;
            }
        }

        public string LinkedParameter
        {
            get
            {
                return this.linkedParameter;
            }
            set
            {
                this.linkedParameter = value;
            }
        }

        /// <summary>
        /// Starts as an empty string; GetMenu and MenuBuilderForSCL set it from resources or
        /// attribute text.
        /// </summary>
        public string Caption
        {
            get
            {
                return this.menuCaption;
            }
            set
            {
                menuCaption = value;
            }
        }
    }
}
