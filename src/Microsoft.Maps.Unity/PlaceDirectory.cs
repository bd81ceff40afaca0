/*
 * Builds lookup tables over an ontology's entity types, relationship types and name roles once, in
 * the constructor, and answers id and name queries from them. Each entity type id maps to a set
 * holding its own id and those of its ancestors, found by following ParentTypeId until a type is
 * its own parent or the parent is unknown. FindRelatedPlaceNames uses those sets the other way
 * round, listing every type that has a given type in its set. Seven RelationTypeKey values are
 * bound to name roles looked up by fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class PlaceDirectory
{
    private readonly OntologyItem ontology;
    private readonly BiDictionary<int, string> placeNames;
    private readonly BiDictionary<int, string> relationshipNames;
    private readonly Dictionary<int, EntityTypeDefinition> placesById;
    private readonly Dictionary<string, EntityTypeDefinition> placesByName;
    private readonly Dictionary<int, HashSet<int>> ancestorsById;
    private readonly Dictionary<RelationTypeKey, NameIdPairItem> relationTypes;

    private readonly Dictionary<string, NameIdPairItem> nameRolesByKey;

    private readonly NameIdPairItem defaultRelationType;

    public NameIdPairItem DefaultRelationType() => this.defaultRelationType;

    public PlaceDirectory(OntologyItem xomlResult)
    {
        this.ontology = xomlResult;
        // Building ToDictionary over ids or key names throws ArgumentException if the ontology
        // repeats one.
        this.placeNames = new BiDictionary<int, string>(((IEnumerable<EntityTypeDefinition>)this.ontology.EntityTypes()).Select(a => new Tuple<int, string>(a.TypeId, a.TypeKeyName)));
        this.relationshipNames = new BiDictionary<int, string>(((IEnumerable<NameIdPairItem>)this.ontology.RelationshipTypes()).Select(a => new Tuple<int, string>(a.Id, a.KeyName)));
        this.placesById = ((IEnumerable<EntityTypeDefinition>)this.ontology.EntityTypes()).ToDictionary(a => a.TypeId);
        this.placesByName = ((IEnumerable<EntityTypeDefinition>)this.ontology.EntityTypes()).ToDictionary(a => a.TypeKeyName);
        // Must come after placesById, because GetAncestors reaches FindPlace, which reads that
        // table.
        this.ancestorsById = ((IEnumerable<EntityTypeDefinition>)this.ontology.EntityTypes()).ToDictionary(a => a.TypeId, new Func<EntityTypeDefinition, HashSet<int>>(this.GetAncestors));
        this.nameRolesByKey = ((IEnumerable<NameIdPairItem>)this.ontology.NameRoles()).ToDictionary(a => a.KeyName);
        // Needs nameRolesByKey to be filled first; an absent key throws KeyNotFoundException and
        // aborts construction.
        this.relationTypes = this.BuildRelationTypes();
        // Must follow BuildRelationTypes, because it reads relationTypes.
        this.defaultRelationType = this.GetRelationType(RelationTypeKey.Default);
    }

    /// <summary>
    /// Returns int.MinValue for an unknown type key name.
    /// </summary>
    private int GetPlaceId(string name)
    {
        if (!this.placesByName.TryGetValue(name, out var entity))
        {
            return int.MinValue;
        }
        else
        {
            return entity.TypeId;
        }
    }

    private Dictionary<RelationTypeKey, NameIdPairItem> BuildRelationTypes()
    {
        Dictionary<RelationTypeKey, NameIdPairItem> result = new Dictionary<RelationTypeKey, NameIdPairItem>();
        result[RelationTypeKey.Default] = this.nameRolesByKey[StringDecoder.Decode(new byte[] { 1, 84, 87, 70, 119, 82, 71, 108, 122, 99, 71, 120, 104, 101, 81, 61, 61 })];
        result[RelationTypeKey.Variant1] = this.nameRolesByKey[StringDecoder.Decode(new byte[] { 1, 85, 50, 104, 112, 90, 87, 120, 107, 82, 71, 108, 122, 99, 71, 120, 104, 101, 84, 69, 61 })];
        result[RelationTypeKey.Variant2] = this.nameRolesByKey[StringDecoder.Decode(new byte[] { 1, 85, 50, 104, 112, 90, 87, 120, 107, 82, 71, 108, 122, 99, 71, 120, 104, 101, 84, 73, 61 })];
        result[RelationTypeKey.Variant3] = this.nameRolesByKey[StringDecoder.Decode(new byte[] { 1, 85, 50, 104, 112, 90, 87, 120, 107, 82, 71, 108, 122, 99, 71, 120, 104, 101, 84, 77, 61 })];
        result[RelationTypeKey.Variant4] = this.nameRolesByKey[StringDecoder.Decode(new byte[] { 1, 85, 50, 104, 112, 90, 87, 120, 107, 82, 71, 108, 122, 99, 71, 120, 104, 101, 84, 81, 61 })];
        result[RelationTypeKey.Variant5] = this.nameRolesByKey[StringDecoder.Decode(new byte[] { 1, 85, 50, 104, 112, 90, 87, 120, 107, 82, 71, 108, 122, 99, 71, 120, 104, 101, 84, 85, 61 })];
        result[RelationTypeKey.Variant6] = this.nameRolesByKey[StringDecoder.Decode(new byte[] { 1, 85, 50, 104, 112, 90, 87, 120, 107, 82, 71, 108, 122, 99, 71, 120, 104, 101, 84, 89, 61 })];
        return result;
    }

    private HashSet<int> CollectAncestorIds(EntityTypeDefinition xomlEntity)
    {
        HashSet<int> relationships = new HashSet<int>();
        // Type 5 with parent 3, where 3 is its own parent, gives {5, 3}; a parent id missing from
        // placesById ends the walk with the ids gathered so far.
        do
        {
            relationships.Add(xomlEntity.TypeId);
            if (xomlEntity.TypeId == xomlEntity.ParentTypeId)
            {
                return relationships;
            }
            xomlEntity = this.FindPlace(xomlEntity.ParentTypeId);
        }
        while (xomlEntity != null);
        return relationships;
    }

    public IEnumerable<string> FindRelatedPlaceNames(string minorName)
    {
        // Returns null for an unknown name; otherwise it returns a lazy sequence evaluated on each
        // enumeration, which includes the type itself because its own id is in its set.
        if (this.placeNames.TryGetReverse(minorName, out var minorId))
        {
            return this.ancestorsById.Where(a =>
            {
                var kvp = a;
                return kvp.Value.Contains(minorId);
            }).Select(a =>
            {
                var kvp = a;
                return this.GetPlaceName(kvp.Key);
            });
        }

        return null;
    }

    public string GetPlaceName(int major)
    {
        if (!this.placeNames.TryGetForward(major, out var name))
        {
            return null;
        }
        return name;
    }

    /// <summary>
    /// Unknown ids get a fixed text instead of null.
    /// </summary>
    public string GetRelationshipName(int relationship)
    {
        if (!this.relationshipNames.TryGetForward(relationship, out var name))
        {
            return "Invalid Relationship Type";
        }
        return name;
    }

    public int GetRelationshipId(string name)
    {
        // Unknown names give -1.
        if (!this.relationshipNames.TryGetReverse(name, out int relationship))
        {
            return -1;
        }
        return relationship;
    }

    internal NameIdPairItem GetRelationType(RelationTypeKey kind)
    {
        // Throws KeyNotFoundException for any key that BuildRelationTypes did not set.
        return this.relationTypes[kind];
    }

    /// <summary>
    /// Returns null when no entity type has this id.
    /// </summary>
    internal EntityTypeDefinition FindPlace(int id)
    {
        if (!this.placesById.TryGetValue(id, out var match))
        {
            return null;
        }
        else
        {
            return match;
        }
    }

    private HashSet<int> GetAncestors(EntityTypeDefinition css)
    {
        return this.CollectAncestorIds(css);
    }
}
