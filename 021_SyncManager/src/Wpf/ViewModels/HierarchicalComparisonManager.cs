/*
 * Turns a sync plan into a folder tree of comparison nodes and keeps a flat, filtered list of the
 * rows the tree view should show. Build groups the plan's operations by path and creates a node
 * for each item, plus any missing parent folders. It then works out folder existence and check
 * states from the bottom up and fills FlatVisibleRows. Every node lives in one case-insensitive
 * map keyed by its backslash-separated relative path, and lookups, counts and the included-path
 * set all read from it. A change to search text, filter, expansion or hidden paths rebuilds the
 * flat list from the root nodes and then raises StructureOrFilterChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Wpf.ViewModels
{
    public sealed class HierarchicalComparisonManager
    {
        private readonly List<ComparisonTreeNode> _rootNodes = new List<ComparisonTreeNode>();
        /// <summary>
        /// Keys are normalized paths such as "a\b\c.txt", so "A/B/c.txt" from the plan and
        /// "a\b\c.txt" from FindByPath reach the same node.
        /// </summary>
        private readonly Dictionary<string, ComparisonTreeNode> _nodeByPath = new Dictionary<string, ComparisonTreeNode>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Traverse stops at a hidden path, so hiding a folder also drops its whole subtree from
        /// the flat list.
        /// </summary>
        private readonly HashSet<string> _hiddenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private ComparisonTreeFilter _activeFilter = ComparisonTreeFilter.All;
        private string _searchText = "";

        public ObservableCollection<ComparisonTreeNode> FlatVisibleRows { get; } = new ObservableCollection<ComparisonTreeNode>();

        public event Action? StructureOrFilterChanged;   // fires after FlatVisibleRows is rebuilt
        public event Action? CheckChanged;                // fires when any check changes

        public ComparisonTreeFilter ActiveFilter
        {
            get => _activeFilter;
            set { if (_activeFilter != value) { _activeFilter = value; RebuildFlatList(); } }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // A null value becomes an empty search, and the compare ignores case, so changing
                // "Foo" to "foo" neither stores the new text nor rebuilds.
                string v = (value ?? "").Trim();
                if (!string.Equals(_searchText, v, StringComparison.OrdinalIgnoreCase))
                {
                    _searchText = v;
                    // Ancestors of matching files are expanded before the rebuild, because
                    // Traverse never visits the children of a collapsed folder.
                    if (!string.IsNullOrEmpty(_searchText)) AutoExpandMatchingParents();
                    RebuildFlatList();
                }
            }
        }

        // ── Build from plan ──────────────────────────────────────────────────

        public void Build(SyncPlan plan, IEnumerable<ItemRow>? rows = null)
        {
            // All earlier state is dropped, including hidden paths, so a new plan starts with
            // nothing hidden.
            _rootNodes.Clear();
            _nodeByPath.Clear();
            FlatVisibleRows.Clear();
            _hiddenPaths.Clear();

            var opsByPath = plan.Operations
                .GroupBy(o => o.RelativePath, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => (IReadOnlyList<SyncOperation>)g.ToList(), StringComparer.OrdinalIgnoreCase);

            // A path always sorts before any longer path it is a prefix of, so a folder's own item
            // is met before the paths beneath it. The folder node is therefore created with its
            // item, not as a bare intermediate.
            var items = plan.Operations
                .Select(o => o.Item)
                .DistinctBy(i => i.RelativePath, StringComparer.OrdinalIgnoreCase)
                .OrderBy(i => i.RelativePath, StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var item in items)
                EnsurePathNode(item.RelativePath, item.IsDirectory, item, opsByPath.GetValueOrDefault(item.RelativePath));

            // Existence must be set on a fully built tree. Check states follow, and the flat list
            // comes last so the rows reflect both.
            PropagateFolderExistence();
            UpdateAllFolderChecks();
            RebuildFlatList();
        }

        private void PropagateFolderExistence()
        {
            foreach (var node in _nodeByPath.Values.Where(n => n.IsDirectory))
            {
                bool srcHas = HasSourceRecursive(node);
                bool tgtHas = HasTargetRecursive(node);
                node.SourceExists = srcHas;
                node.TargetExists = tgtHas;
                // Override symbol for pure folder rows (not in plan)
                if (node.Item == null)
                    node.StatusSymbol = srcHas && !tgtHas ? "→" : (!srcHas && tgtHas ? "←" : "=");
            }
        }

        private void UpdateAllFolderChecks()
        {
            // Nested folders have a greater Depth, so each folder is updated after every folder
            // inside it.
            var folders = _nodeByPath.Values.Where(n => n.IsDirectory).OrderByDescending(n => n.Depth).ToList();
            foreach (var f in folders) f.UpdateCheckFromChildrenDirect();
        }

        /// <summary>
        /// Returns true if the node's own item or any descendant's item exists on the source. A
        /// folder with no items anywhere below it gives false.
        /// </summary>
        private static bool HasSourceRecursive(ComparisonTreeNode node)
        {
            if (node.Item != null && node.Item.SourceExists) return true;
            return node.Children.Any(HasSourceRecursive);
        }

        private static bool HasTargetRecursive(ComparisonTreeNode node)
        {
            if (node.Item != null && node.Item.TargetExists) return true;
            return node.Children.Any(HasTargetRecursive);
        }

        private ComparisonTreeNode EnsurePathNode(string relativePath, bool isDirectory, ComparisonItem? item, IReadOnlyList<SyncOperation>? ops)
        {
            // For example, "/a/b/" becomes "a\b".
            var normalized = relativePath.Replace('/', '\\').Trim('\\');
            // A path already in the map is returned as it is, and its item and ops are not
            // replaced.
            if (_nodeByPath.TryGetValue(normalized, out var existing)) return existing;

            var segments = normalized.Split('\\', StringSplitOptions.RemoveEmptyEntries);
            ComparisonTreeNode? parent = null;
            var current = "";

            for (int i = 0; i < segments.Length; i++)
            {
                var segment = segments[i];
                // For "a\b\c.txt" the loop visits "a" (depth 0), "a\b" (depth 1) and "a\b\c.txt"
                // (depth 2).
                current = i == 0 ? segment : current + "\\" + segment;
                // Every segment before the last is a folder. Only the last takes isDirectory, the
                // item and the ops.
                bool currentIsDir = i < segments.Length - 1 || isDirectory;

                if (!_nodeByPath.TryGetValue(current, out var node))
                {
                    bool isLeaf = i == segments.Length - 1;
                    var leafItem = isLeaf ? item : null;
                    var leafOps  = isLeaf ? ops  : null;

                    node = new ComparisonTreeNode(current, segment, i, currentIsDir, leafItem, leafOps, parent);
                    // Expanding or collapsing any node rebuilds the flat list, and any node's
                    // check change is forwarded to this manager's CheckChanged.
                    node.ExpandedChanged = _ => RebuildFlatList();
                    node.CheckChanged    = _ => CheckChanged?.Invoke();

                    _nodeByPath[current] = node;
                    if (parent != null) parent.Children.Add(node);
                    else _rootNodes.Add(node);
                }

                // An existing node also becomes the parent, so later segments attach under the
                // node already in the tree.
                parent = node;
            }

            // For a path with no segments the loop does not run, and parent is still null here.
            return parent!;
        }

        // ── Expand / Collapse ────────────────────────────────────────────────

        public void ExpandAll()
        {
            foreach (var n in _nodeByPath.Values.Where(n => n.IsDirectory))
                n.IsExpanded = true;
            // The list is rebuilt once here, after every folder has been changed.
            RebuildFlatList();
        }

        public void CollapseAll()
        {
            foreach (var n in _nodeByPath.Values.Where(n => n.IsDirectory))
                n.IsExpanded = false;
            RebuildFlatList();
        }

        private void AutoExpandMatchingParents()
        {
            // Only file nodes are tested, so a folder whose own name matches is not expanded.
            // Clearing the search later does not collapse anything.
            foreach (var fileNode in _nodeByPath.Values.Where(n => !n.IsDirectory))
            {
                if (fileNode.Name.Contains(_searchText, StringComparison.OrdinalIgnoreCase) ||
                    fileNode.RelativePath.Contains(_searchText, StringComparison.OrdinalIgnoreCase))
                {
                    var p = fileNode.Parent;
                    while (p != null) { p.IsExpanded = true; p = p.Parent; }
                }
            }
        }

        // ── Hide / Restore ───────────────────────────────────────────────────

        public void HideNode(ComparisonTreeNode node)
        {
            // The node's normalized path is stored, so it stays hidden across rebuilds until
            // RestoreHidden or the next Build.
            _hiddenPaths.Add(node.RelativePath);
            RebuildFlatList();
        }

        public void HideNodes(IEnumerable<ComparisonTreeNode> nodes)
        {
            foreach (var n in nodes) _hiddenPaths.Add(n.RelativePath);
            RebuildFlatList();
        }

        public void RestoreHidden()
        {
            _hiddenPaths.Clear();
            RebuildFlatList();
        }

        public int HiddenCount => _hiddenPaths.Count;

        public void SetAllChecked(bool isChecked)
        {
            // Only root nodes are set here, and CheckChanged is raised once afterwards, whatever
            // the node callbacks also raise.
            foreach (var root in _rootNodes)
                root.IsChecked = isChecked;
            CheckChanged?.Invoke();
        }

        // ── Check operations ─────────────────────────────────────────────────

        public HashSet<string> GetIncludedRelativePaths() =>
            _nodeByPath.Values
                .Where(n => !n.IsDirectory && n.CanInclude && n.IsChecked == true)
                .Select(n => n.RelativePath)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // ── Summary counts (per file, includes everything in _nodeByPath) ───

        public int TotalAnalyzed      => _nodeByPath.Values.Count(n => !n.IsDirectory);
        public int IdenticalCount     => _nodeByPath.Values.Count(n => !n.IsDirectory && n.Item?.Status == ComparisonStatus.Identical);
        /// <summary>
        /// Any status other than Identical counts here, including SourceOnly, TargetOnly, Conflict
        /// and Error. File nodes without an item are left out.
        /// </summary>
        public int DifferentCount     => _nodeByPath.Values.Count(n => !n.IsDirectory && n.Item?.Status != null && n.Item.Status != ComparisonStatus.Identical);
        public int SourceOnlyCount    => _nodeByPath.Values.Count(n => !n.IsDirectory && n.Item?.Status == ComparisonStatus.SourceOnly);
        public int TargetOnlyCount    => _nodeByPath.Values.Count(n => !n.IsDirectory && n.Item?.Status == ComparisonStatus.TargetOnly);
        /// <summary>
        /// A file counts if the node is flagged as a conflict or its item status is Conflict, and
        /// it is counted once even when both are true.
        /// </summary>
        public int ConflictCount      => _nodeByPath.Values.Count(n => !n.IsDirectory && (n.IsConflict || n.Item?.Status == ComparisonStatus.Conflict));
        public int ErrorCount         => _nodeByPath.Values.Count(n => !n.IsDirectory && n.Item?.Status == ComparisonStatus.Error);
        /// <summary>
        /// IsChecked is compared with true, so null (undetermined) and false checks are both
        /// excluded.
        /// </summary>
        public int ExecutableCheckedCount => _nodeByPath.Values.Count(n => !n.IsDirectory && n.CanInclude && n.IsChecked == true);

        // ── Flat list (filtered visible rows) ────────────────────────────────

        private bool NodeMatchesFilter(ComparisonTreeNode node)
        {
            // Search always applies
            if (_searchText.Length > 0 &&
                !node.Name.Contains(_searchText, StringComparison.OrdinalIgnoreCase) &&
                !node.RelativePath.Contains(_searchText, StringComparison.OrdinalIgnoreCase))
            {
                // A directory passes if any child matches
                return node.IsDirectory && node.Children.Any(NodeMatchesFilter);
            }

            // Under All, every node that got past the search passes.
            if (_activeFilter == ComparisonTreeFilter.All) return true;

            // A folder shows only if some descendant passes, with the search applied again at each
            // level. For example, under Different, a folder whose files are all Identical is
            // dropped.
            if (node.IsDirectory)
                return node.Children.Any(NodeMatchesFilter);

            // A file without an item is treated as Identical.
            var status = node.Item?.Status ?? ComparisonStatus.Identical;
            return _activeFilter switch
            {
                ComparisonTreeFilter.Different  => status != ComparisonStatus.Identical,
                ComparisonTreeFilter.Identical  => status == ComparisonStatus.Identical,
                ComparisonTreeFilter.SourceOnly => status == ComparisonStatus.SourceOnly,
                ComparisonTreeFilter.TargetOnly => status == ComparisonStatus.TargetOnly,
                ComparisonTreeFilter.Conflict   => node.IsConflict || status == ComparisonStatus.Conflict,
                ComparisonTreeFilter.Error      => status == ComparisonStatus.Error,
                ComparisonTreeFilter.Checked    => node.IsChecked == true,
                _ => true
            };
        }

        public void RebuildFlatList()
        {
            FlatVisibleRows.Clear();
            // Folders sort before files, then by name ignoring case. For example, the roots "b"
            // (folder), "A.txt" and "a" (folder) come out as a, b, A.txt.
            foreach (var root in _rootNodes.OrderBy(c => !c.IsDirectory).ThenBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
                Traverse(root);
            StructureOrFilterChanged?.Invoke();
        }

        private void Traverse(ComparisonTreeNode node)
        {
            // Returning here skips the node and all its descendants, whatever their own filter
            // result.
            if (_hiddenPaths.Contains(node.RelativePath)) return;

            // Children are still visited when this node fails the filter. A failing folder has no
            // passing descendant, so none of them get added.
            if (NodeMatchesFilter(node))
                FlatVisibleRows.Add(node);

            // Children of a collapsed folder are never added, even when they match the search or
            // filter.
            if (node.IsDirectory && node.IsExpanded)
            {
                foreach (var child in node.Children.OrderBy(c => !c.IsDirectory).ThenBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
                    Traverse(child);
            }
        }

        public ComparisonTreeNode? FindByPath(string relativePath)
        {
            // The same normalization as EnsurePathNode, so "a/b/" finds the node stored as "a\b".
            var normalized = relativePath.Replace('/', '\\').Trim('\\');
            return _nodeByPath.GetValueOrDefault(normalized);
        }

        public IEnumerable<ComparisonTreeNode> AllNodes => _nodeByPath.Values;
    }
}
