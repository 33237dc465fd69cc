/*
 * Keeps metric properties in a tree of named nodes under one root, where a metric path's parts
 * name the nodes from the root down. Updates enter only through the root. UpdateProperty first
 * checks the root's cache by id. On a miss it walks or creates the node path with GetChild, then
 * stores or updates the property at that node. A newly added property is linked into same-named
 * group properties on its ancestors, and the result is cached. GetAllChildrenProperties walks the
 * tree depth-first to collect stored values, skipping placeholders.
 */
using System;
using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Metrics
{
    public class MetricSystemData
    {
        private string Name;
        /// <summary>
        /// Marks the root; IsRootNode compares the node's name to this value.
        /// </summary>
        private const string RootName = "_ROOT_";

        private MetricSystemData parent;

        private Dictionary<string, MetricSystemData> children;
        private Dictionary<string, IMetricSystemDataProperty> properties;
        /// <summary>
        /// Filled only on the root and keyed by full metric id, so repeat updates skip the tree
        /// walk.
        /// </summary>
        private Dictionary<MetricId, IMetricSystemDataProperty> cachedProperties;
        /// <summary>
        /// The only public way to build a node; every other node is made inside GetChild when a
        /// path part is first seen.
        /// </summary>
        public static MetricSystemData CreateRootNode() {
            return new MetricSystemData(RootName);
        }
        
        private MetricSystemData(string name)
        {
            Validation.CheckString(name, "name");

            Name = name;

            parent = null;
        }

        /// <summary>
        /// Created on first access, so nodes that never get children, properties or cache entries
        /// allocate no dictionary.
        /// </summary>
        private Dictionary<string, MetricSystemData> Children {
            get {
                if (children == null)
                {
                    children = new Dictionary<string, MetricSystemData>();
                }    
                return children;
            }
        }
        
        private Dictionary<string, IMetricSystemDataProperty> Properties {
            get {
                if(properties == null)
                {
                    properties = new Dictionary<string, IMetricSystemDataProperty>();
                }    
                return properties;
            }
        }

        private Dictionary<MetricId, IMetricSystemDataProperty> CachedProperties {
            get {
                if(cachedProperties == null)
                {
                    cachedProperties = new Dictionary<MetricId, IMetricSystemDataProperty>();
                }    
                return cachedProperties;
            }
        }
        
        public void UpdateProperty(MetricId id, IGameEventProperty property)
        {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(property, "property");



            // only update if I am the root node
            if (!IsRootNode())
            {
                return;
            }

            // Cache hit: the property stored earlier for this id takes the new event value
            // directly.
            if (CachedProperties.ContainsKey(id))
            {
                IMetricSystemDataProperty property1 = CachedProperties[id];
                property1.UpdateValue(property);
            }
            else
            {
                // Walks the path parts from the root, creating any missing nodes, so child is the
                // node for the id's path.
                MetricSystemData child = GetChild(id.Path.Parts);
                if (child.Properties.ContainsKey(id.Name))
                {
                    // A placeholder is replaced by a real property built from this event, and its
                    // handler is passed along so subscribers added before any data arrived stay
                    // attached.
                    if (child.Properties[id.Name] is UndefinedMetricSystemDataProperty)
                    {
                        
                        UndefinedMetricSystemDataProperty props = child.Properties[id.Name] as UndefinedMetricSystemDataProperty;
                        child.Properties[id.Name] = new MetricSystemDataProperty(id,property,props.dataChangedHandler);
                    }
                    else if (child.Properties[id.Name] is GroupMetricSystemDataProperty)
                    {
                        // Groups are not updated directly by events
                    }
                    else
                    {
                        //Otherwise, update the value we have stored with the value we were given
                        child.Properties[id.Name].UpdateValue(property);
                    }
                }
                else
                {
                    child.Properties.Add(id.Name, new MetricSystemDataProperty(id, property));
                    
                    //After adding a new property notify any group that is able to recieve said property (I know the group exists, but am unsure if its the correct group)                
                    for (MetricSystemData ntr = child.parent; ntr != null; ntr = ntr.parent)
                    {
                        // Each ancestor up to the root is checked; a same-named entry that is a
                        // group gets the new property as a child, and other entries are left
                        // alone.
                        if (ntr.Properties.ContainsKey(id.Name))
                        {
                            GroupMetricSystemDataProperty groupProperty = ntr.Properties[id.Name] as GroupMetricSystemDataProperty;
                            if (groupProperty != null)
                            {
                                groupProperty.AddChildProperty(child.Properties[id.Name]);
                            }
                        }
                    }
                }
                // Runs whichever branch above ran, and is reached only when the id is not cached
                // yet, so Add never meets a duplicate key.
                CachedProperties.Add(id,child.Properties[id.Name]);
            }
        }

        private bool IsRootNode() {
            return Name == RootName;
        }
        private MetricSystemData GetChild(IEnumerable<String> path)
        {
            // Copies the parts into a new list because the overload below removes parts as it
            // descends.
            return GetChild(new List<String>(path));
        }
        /// <summary>
        /// Resolves a path below this node, consuming one part per non-root level from one shared
        /// list. Example with path [a, b]: the root hands the whole list to its children; node a
        /// matches, removes its part to leave [b]; node b sees one matching part and returns
        /// itself. If a has no child b, one is created, added and asked again, which returns it.
        /// </summary>
        private MetricSystemData GetChild(IList<String> path)
        {
            //Make sure the current node has the name for this node
            if (!IsRootNode() && path[0] != Name)
            {
                // Wrong branch, so the caller tries its next child; returning before RemoveAt
                // leaves the shared list intact for that sibling.
                return null;    
            }
            if (path.Count == 1 && !IsRootNode())
            {
                return this;
            }
            if (!IsRootNode())
            {
                path.RemoveAt(0);
            }
            MetricSystemData child = null;
            foreach (MetricSystemData curChild in Children.Values)
            {
                child = curChild.GetChild(path);
                if (child != null)
                {
                    break;
                }
            }
            // No child matched, so the rest of the path is new from here; an empty path throws
            // when path[0] is read.
            if (child == null)
            {
                //if our path is not in our potential children , create the child
                MetricSystemData childNotInPath = new MetricSystemData(path[0]);
                AddChild(childNotInPath);
                child = childNotInPath.GetChild(path);
            }
            return child;
        }
        /// <summary>
        /// Gets all properties from current node to children
        /// </summary>
        /// <param name="allProperties">used to go through list of metric system data properties</param>
        public void GetAllChildrenProperties(ref IList<IMetricSystemDataProperty> allProperties)
        {
            // Own properties are added before the children's, giving a parent-first, depth-first
            // order; placeholders carry no value and are left out.
            if(Properties.Count >0)
            {
                foreach (IMetricSystemDataProperty property in Properties.Values)
                {
                    if (!(property is UndefinedMetricSystemDataProperty))
                    {
                        allProperties.Add(property);
                    }
                }
            }
            if(Children.Count >0)
            {
                foreach (MetricSystemData child in Children.Values)
                {
                    child.GetAllChildrenProperties(ref allProperties);
                }
            }
        }
        
        /// <summary>
        /// Keeps the first node added under a given name and ignores later ones with that name;
        /// parent is set only when the child is actually added.
        /// </summary>
        void AddChild(MetricSystemData child)
        {
            Validation.CheckNotNull(child, "child");
            Validation.CheckString(child.Name, "child.pathName");

            if (Children.ContainsKey(child.Name))
            {
                return;
            }
            Children.Add(child.Name, child);
            child.parent = this;
        }
    }
}
