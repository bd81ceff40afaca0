/*
 * Represents a table in the schema tree with a label, root flag, fields, child tables, parent
 * link, tags and annotations. The children list starts empty and has no public setter, so it
 * changes only through the list that GetChildren returns.
 */
using System.Collections.Generic;
using System.Linq;

internal class ModelTable : SchemaNode
{
    private ModelTable parent;
    private bool isRoot;
    private IList<ModelField> fields;
    private IList<ModelTable> children;
    private IList<string> tags;
    private List<Annotation> annotations;

    public ModelTable(
        string label,
        bool isRoot,
        IList<ModelField> fields)
    {
        SetLabel(label);
        SetIsRoot(isRoot);
        SetFields(fields);
        SetChildren(new List<ModelTable>());
    }

    public ModelTable GetParent()
    {
        return parent;
    }

    public void SetParent(ModelTable parent)
    {
        this.parent = parent;
    }

    public bool GetIsRoot()
    {
        return isRoot;
    }

    private void SetIsRoot(bool isRoot)
    {
        this.isRoot = isRoot;
    }

    public IList<ModelField> GetFields()
    {
        return fields;
    }

    private void SetFields(IList<ModelField> fields)
    {
        this.fields = fields;
    }

    public bool HasChildTables()
    {
        return GetChildren().Any();
    }

    public IList<ModelTable> GetChildren()
    {
        return children;
    }

    private void SetChildren(IList<ModelTable> children)
    {
        this.children = children;
    }

    public IList<string> GetTags()
    {
        return tags;
    }

    public void SetTags(IList<string> tags)
    {
        this.tags = tags;
    }

    /// <summary>
    /// A table is inlinable only when it is not a root, has no child tables and holds exactly one
    /// field that is neither a reference nor a list. An empty field list fails the count check
    /// before index 0 is read.
    /// </summary>
    public bool IsInlinable()
    {
        return !GetIsRoot() &&
               !HasChildTables() &&
               GetFields().Count == 1 &&
               !GetFields()[0].IsReference() &&
               !GetFields()[0].GetIsList();
    }

    public List<Annotation> GetAnnotations()
    {
        return annotations;
    }

    public void SetAnnotations(List<Annotation> annotations)
    {
        this.annotations = annotations;
    }
}
