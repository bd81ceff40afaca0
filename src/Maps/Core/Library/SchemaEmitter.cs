/*
 * Walks the tables of a SchemaModel and reports, through five events, the columns each table
 * needs, so subscribers can build their output from the callbacks alone. EmitTables keeps a
 * worklist seeded with the model's type entries. Child tables that cannot be inlined, and tables
 * reached through non-enum references, are queued as they are met unless already emitted. For each
 * table it raises TableVisited, then events for a type byte and each child when the table has
 * children, then events for each non-ignored field, and finally TableCompleted. Handlers must be
 * added through the Add methods before EmitTables runs in order to see every event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class SchemaEmitter
{
    private SchemaModel model;

    /// <summary>
    /// Kept private so that subscribing and unsubscribing go only through the Add and Remove
    /// methods below.
    /// </summary>
    private event EventHandler<TableEventArgs> TableVisited;
    private event EventHandler<TableEventArgs> TableCompleted;
    private event EventHandler<FieldEventArgs> ScalarFieldEmitted;
    private event EventHandler<LengthEventArgs> LengthFieldEmitted;
    private event EventHandler<FieldEventArgs> DataFieldEmitted;

    public class TableEventArgs : EventArgs
    {
        private ModelTable table;

        public ModelTable GetTable()
        {
            return table;
        }

        internal void SetTable(ModelTable table)
        {
            this.table = table;
        }
    }

    /// <summary>
    /// In the events raised below, the FieldName slot carries the element type, such as "Byte",
    /// "Char" or a type name, and the TypeName slot carries the column name.
    /// </summary>
    public class FieldEventArgs : EventArgs
    {
        private string fieldName;
        private string typeName;

        public string GetFieldName()
        {
            return fieldName;
        }

        internal void SetFieldName(string fieldName)
        {
            this.fieldName = fieldName;
        }

        public string GetTypeName()
        {
            return typeName;
        }

        internal void SetTypeName(string typeName)
        {
            this.typeName = typeName;
        }
    }

    /// <summary>
    /// IsRange is true for a list field's "_Range" column and false for a string's "_Lengths"
    /// column.
    /// </summary>
    public class LengthEventArgs : EventArgs
    {
        private string name;
        private bool isRange;

        public string GetName()
        {
            return name;
        }

        internal void SetName(string name)
        {
            this.name = name;
        }

        public bool GetIsRange()
        {
            return isRange;
        }

        internal void SetIsRange(bool isRange)
        {
            this.isRange = isRange;
        }
    }

    internal SchemaEmitter(SchemaModel model)
    {
        this.model = model;
    }

    public void AddTableVisited(EventHandler<TableEventArgs> handler)
    {
        TableVisited += handler;
    }

    public void RemoveTableVisited(EventHandler<TableEventArgs> handler)
    {
        TableVisited -= handler;
    }

    public void AddTableCompleted(EventHandler<TableEventArgs> handler)
    {
        TableCompleted += handler;
    }

    public void RemoveTableCompleted(EventHandler<TableEventArgs> handler)
    {
        TableCompleted -= handler;
    }

    public void AddScalarFieldEmitted(EventHandler<FieldEventArgs> handler)
    {
        ScalarFieldEmitted += handler;
    }

    public void RemoveScalarFieldEmitted(EventHandler<FieldEventArgs> handler)
    {
        ScalarFieldEmitted -= handler;
    }

    public void AddLengthFieldEmitted(EventHandler<LengthEventArgs> handler)
    {
        LengthFieldEmitted += handler;
    }

    public void RemoveLengthFieldEmitted(EventHandler<LengthEventArgs> handler)
    {
        LengthFieldEmitted -= handler;
    }

    public void AddDataFieldEmitted(EventHandler<FieldEventArgs> handler)
    {
        DataFieldEmitted += handler;
    }

    public void RemoveDataFieldEmitted(EventHandler<FieldEventArgs> handler)
    {
        DataFieldEmitted -= handler;
    }

    public void EmitTables()
    {
        // Holds the tables already emitted; checking it before queuing means each table is visited
        // at most once, so reference cycles still end.
        HashSet<ModelTable> output = new HashSet<ModelTable>();

        HashSet<ModelTable> remainingClasses = new HashSet<ModelTable>();
        // Every type entry is queued up front, and tables reached only as children or references
        // are added later.
        foreach (ModelTable table in model.GetTypeEntries())
        {
            remainingClasses.Add(table);
        }

        while (remainingClasses.Any())
        {
            // A HashSet has no defined order, so tables come out in whatever order First returns
            // rather than in model order.
            ModelTable current = remainingClasses.First();
            remainingClasses.Remove(current);
            output.Add(current);

            // Copying the handler to a local before the null check stops a handler removed in
            // between from causing a null call; every event below uses the same pattern.
            EventHandler<TableEventArgs> readerEvent = TableVisited;
            if (readerEvent != null)
            {
                TableEventArgs readerArgs = new TableEventArgs();
                readerArgs.SetTable(current);
                readerEvent(this, readerArgs);
            }

            // A table with children gets a byte column named after its label plus "_Type", for
            // example "Shape_Type", before one entry per child.
            if (current.HasChildTables())
            {
                EventHandler<FieldEventArgs> typeFieldEvent = ScalarFieldEmitted;
                if (typeFieldEvent != null)
                {
                    FieldEventArgs typeFieldArgs = new FieldEventArgs();
                    typeFieldArgs.SetFieldName("Byte");
                    typeFieldArgs.SetTypeName(current.GetLabel() + "_Type");
                    typeFieldEvent(this, typeFieldArgs);
                }

                foreach (ModelTable child in current.GetChildren())
                {
                    // A child that cannot be inlined gets a "_Data" column here and its own visit
                    // later.
                    if (!child.IsInlinable())
                    {
                        EventHandler<FieldEventArgs> childDataEvent = DataFieldEmitted;
                        if (childDataEvent != null)
                        {
                            FieldEventArgs childDataArgs = new FieldEventArgs();
                            childDataArgs.SetFieldName(child.GetLabel() + "_Data");
                            childDataArgs.SetTypeName(child.GetLabel());
                            childDataEvent(this, childDataArgs);
                        }

                        // A HashSet ignores a table that is already queued, so a child shared by
                        // several parents is emitted once.
                        if (!output.Contains(child))
                        {
                            remainingClasses.Add(child);
                        }
                    }
                    else if (child.GetFields()[0].GetValueType() == typeof(string))
                    {
                        // An inlined string child is stored as a lengths column plus a char column
                        // instead of as a table.
                        EventHandler<LengthEventArgs> childStringLengthsEvent = LengthFieldEmitted;
                        if (childStringLengthsEvent != null)
                        {
                            LengthEventArgs childLengthArgs = new LengthEventArgs();
                            childLengthArgs.SetName(child.GetLabel() + "_Lengths");
                            childLengthArgs.SetIsRange(false);
                            childStringLengthsEvent(this, childLengthArgs);
                        }

                        EventHandler<FieldEventArgs> childStringArrayEvent = ScalarFieldEmitted;
                        if (childStringArrayEvent != null)
                        {
                            FieldEventArgs childCharsArgs = new FieldEventArgs();
                            childCharsArgs.SetFieldName("Char");
                            childCharsArgs.SetTypeName(child.GetLabel() + "_Chars");
                            childStringArrayEvent(this, childCharsArgs);
                        }
                    }
                    else
                    {
                        EventHandler<FieldEventArgs> childFallbackEvent = ScalarFieldEmitted;
                        if (childFallbackEvent != null)
                        {
                            FieldEventArgs childFallbackArgs = new FieldEventArgs();
                            // Other inlined children become one scalar column typed by their
                            // single field's type name, for example "Int32" for int.
                            childFallbackArgs.SetFieldName(child.GetFields()[0].GetValueType().Name);
                            childFallbackArgs.SetTypeName(child.GetLabel());
                            childFallbackEvent(this, childFallbackArgs);
                        }
                    }
                }
            }

            foreach (ModelField field in current.GetFields())
            {
                // Ignored fields raise no events, and the tables they reference are not queued
                // through them.
                if (!field.GetIsIgnored())
                {
                    // A list field gets a "_Range" column first, then the same element columns a
                    // single value would get.
                    if (field.GetIsList())
                    {
                        EventHandler<LengthEventArgs> fieldRangeEvent = LengthFieldEmitted;
                        if (fieldRangeEvent != null)
                        {
                            LengthEventArgs rangeArgs = new LengthEventArgs();
                            rangeArgs.SetName(field.GetLabel() + "_Range");
                            rangeArgs.SetIsRange(true);
                            fieldRangeEvent(this, rangeArgs);
                        }
                    }

                    // The string check runs before the reference check, so a string-typed field
                    // always takes this branch.
                    if (field.GetValueType() == typeof(string))
                    {
                        EventHandler<LengthEventArgs> fieldStringLengthsEvent = LengthFieldEmitted;
                        if (fieldStringLengthsEvent != null)
                        {
                            LengthEventArgs lengthArgs = new LengthEventArgs();
                            lengthArgs.SetName(field.GetLabel() + "_Lengths");
                            lengthArgs.SetIsRange(false);
                            fieldStringLengthsEvent(this, lengthArgs);
                        }

                        EventHandler<FieldEventArgs> fieldStringArrayEvent = ScalarFieldEmitted;
                        if (fieldStringArrayEvent != null)
                        {
                            FieldEventArgs charsArgs = new FieldEventArgs();
                            charsArgs.SetFieldName("Char");
                            charsArgs.SetTypeName(field.GetLabel() + "_Chars");
                            fieldStringArrayEvent(this, charsArgs);
                        }
                    }
                    else if (!field.IsReference())
                    {
                        // Plain value fields use GetTypeName, so a GridCell field without a custom
                        // type is reported with the type "LocationInGrid".
                        EventHandler<FieldEventArgs> fieldFallbackEvent = ScalarFieldEmitted;
                        if (fieldFallbackEvent != null)
                        {
                            FieldEventArgs fallbackArgs = new FieldEventArgs();
                            fallbackArgs.SetFieldName(field.GetTypeName());
                            fallbackArgs.SetTypeName(field.GetLabel());
                            fieldFallbackEvent(this, fallbackArgs);
                        }
                    }
                    else if (field.GetIsEnum())
                    {
                        // Enum references store one byte per value instead of a link to the enum's
                        // table, and that table is not queued here.
                        EventHandler<FieldEventArgs> fieldByteEvent = ScalarFieldEmitted;
                        if (fieldByteEvent != null)
                        {
                            FieldEventArgs byteArgs = new FieldEventArgs();
                            byteArgs.SetFieldName("Byte");
                            byteArgs.SetTypeName(field.GetLabel());
                            fieldByteEvent(this, byteArgs);
                        }
                    }
                    else
                    {
                        // Other references get a column named after the target table plus "_Data",
                        // and the target is queued if not yet emitted; a null referenced table
                        // throws here.
                        EventHandler<FieldEventArgs> dataEvent = DataFieldEmitted;
                        if (dataEvent != null)
                        {
                            FieldEventArgs dataArgs = new FieldEventArgs();
                            dataArgs.SetFieldName(field.GetReferencedTable().GetLabel() + "_Data");
                            dataArgs.SetTypeName(field.GetLabel());
                            dataEvent(this, dataArgs);
                        }

                        if (!output.Contains(field.GetReferencedTable()))
                        {
                            remainingClasses.Add(field.GetReferencedTable());
                        }
                    }
                }
            }

            // Raised after every column event for this table, so handlers can treat the events
            // between TableVisited and TableCompleted as that table's columns.
            EventHandler<TableEventArgs> writerEvent = TableCompleted;
            if (writerEvent != null)
            {
                TableEventArgs writerArgs = new TableEventArgs();
                writerArgs.SetTable(current);
                writerEvent(this, writerArgs);
            }
        }
    }
}
