/*
 * Models object trees exchanged as JSON: each node holds an object, the relation linking it to its
 * parent and its child nodes, and a graph holds the roots. Parent links are not serialized, so
 * after a graph arrives from the server RecurseSetParent must run before GetParentObjLink returns
 * anything. Traversals flatten a subtree depth-first, treat a null children list as empty and
 * assume no node is its own descendant. Type filters skip nodes without an entity and compare
 * types ignoring case.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Briteza.Base.Object
{
    /// <summary>
    /// 对象图的节点：对象、与上级的关系、下级节点
    /// </summary>
    public class BritezaGraphNode
    {
        public BritezaObject entity { get; set; }

        public BritezaObject relation { get; set; }

        public IList<BritezaGraphNode> children { get; set; } = new List<BritezaGraphNode>();

        /// <summary>
        /// Excluded from JSON; null until RecurseSetParent sets it, and null for roots.
        /// </summary>
        [JsonIgnore]
        internal BritezaGraphNode m_nodeParent;

        /// <summary>
        /// 自身及所有下级节点
        /// </summary>
        public IList<BritezaGraphNode> GetAllNodes()
        {
            // Pre-order: for A with children B (which has child C) and D, the result is A, B, C,
            // D.
            List<BritezaGraphNode> lstNode = new List<BritezaGraphNode>() { this };
            lstNode.AddRange(GetAllChildNodes());
            return lstNode;
        }

        /// <summary>
        /// 所有下级节点（不含自身）
        /// </summary>
        public IList<BritezaGraphNode> GetAllChildNodes()
        {
            List<BritezaGraphNode> lstNode = new List<BritezaGraphNode>();
            foreach (BritezaGraphNode node in children ?? new List<BritezaGraphNode>())
            {
                // Each child's whole subtree comes before the next sibling.
                lstNode.AddRange(node.GetAllNodes());
            }
            return lstNode;
        }

        public IList<BritezaGraphNode> GetAllChildNodesByType(string _strType)
        {
            return _FilterByType(GetAllChildNodes(), _strType);
        }

        /// <summary>
        /// 直接下级中指定类型的节点
        /// </summary>
        public IList<BritezaGraphNode> GetChildByType(string _strType)
        {
            return _FilterByType(children ?? new List<BritezaGraphNode>(), _strType);
        }

        /// <summary>
        /// 上级节点，需先调用BritezaGraph.RecurseSetParent
        /// </summary>
        public BritezaGraphNode GetParentObjLink()
        {
            return m_nodeParent;
        }

        internal static IList<BritezaGraphNode> _FilterByType(IEnumerable<BritezaGraphNode> _lstNode, string _strType)
        {
            List<BritezaGraphNode> lstNode = new List<BritezaGraphNode>();
            foreach (BritezaGraphNode node in _lstNode)
            {
                if (node.entity != null && string.Equals(node.entity.type, _strType, StringComparison.OrdinalIgnoreCase))
                {
                    lstNode.Add(node);
                }
            }
            return lstNode;
        }
    }

    /// <summary>
    /// 对象图
    /// </summary>
    public class BritezaGraph
    {
        public IList<BritezaGraphNode> roots { get; set; } = new List<BritezaGraphNode>();

        /// <summary>
        /// 设置每个节点的上级节点
        /// </summary>
        public void RecurseSetParent()
        {
            foreach (BritezaGraphNode root in roots)
            {
                root.m_nodeParent = null;
                foreach (BritezaGraphNode node in root.GetAllNodes())
                {
                    foreach (BritezaGraphNode child in node.children ?? new List<BritezaGraphNode>())
                    {
                        // A node listed under several parents ends up with the last one visited as
                        // its parent.
                        child.m_nodeParent = node;
                    }
                }
            }
        }

        /// <summary>
        /// 图中指定类型的所有节点
        /// </summary>
        public IList<BritezaGraphNode> GetNodesByClass(string _strType)
        {
            List<BritezaGraphNode> lstNode = new List<BritezaGraphNode>();
            foreach (BritezaGraphNode root in roots)
            {
                // Roots themselves are tested as well as their descendants.
                lstNode.AddRange(BritezaGraphNode._FilterByType(root.GetAllNodes(), _strType));
            }
            return lstNode;
        }
    }

    /// <summary>
    /// 条件运算符：LIKE为包含（不区分大小写）
    /// </summary>
    public enum emCONDITIONOP
    {
        LIKE
    }

    /// <summary>
    /// 查询条件
    /// </summary>
    public class BritezaFilterItem
    {
        public string propName { get; set; }

        public string propValue { get; set; }

        public emCONDITIONOP op { get; set; }
    }
}
