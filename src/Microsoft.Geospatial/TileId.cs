/*
 * A mutable value type wraps a long tile id from TileIds, with 0 standing for Null, whose key is
 * the text 'Null'. Constructors and the Value setter validate through TileIds, which also parses
 * and prints keys. Neighbours come from treating the column bits (even positions) or row bits (odd
 * positions) as a binary counter, flipping bits with a borrow or carry; parents and children move
 * the id by two bits. Write and Read store the id as one Int64.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Geospatial
{
    public struct TileId : IBinarySerializable, IEquatable<TileId>
    {
        /// <summary>
        /// Id 0 fails IsValidTileId, so Null is built through the initializer and not through the
        /// validating constructor.
        /// </summary>
        public static readonly TileId Null = new TileId
        {
            id = 0L
        };

        private long id;

        public TileId(long value)
        {
            if (!TileIds.IsValidTileId(value))
            {
                throw new ArgumentOutOfRangeException("value", value, null);
            }

            id = value;
        }

        /// <summary>
        /// ToTileId range-checks the level, column and row.
        /// </summary>
        internal TileId(TilePosition position)
        {
            id = TileIds.ToTileId(position.LevelOfDetail.Value, position.X, position.Y);
        }

        public TileId(LatLon location, TileLevelOfDetail levelOfDetail)
        {
            id = TileIds.GetTileId(location.LatitudeInDegrees, location.LongitudeInDegrees, levelOfDetail.Value);
        }

        public TileId(in MercatorCoordinate mercatorCoordinate, TileLevelOfDetail levelOfDetail)
        {
            id = TileIds.GetTileIdFromMercator(mercatorCoordinate, levelOfDetail.Value);
        }

        // Same as FromKey but with the ability to handle the null case
        public static TileId Parse(string key)
        {
            // Only the text 'Null' maps to Null; any other key, including null, goes to
            // ParseTileKey, which throws when it cannot parse the key.
            if (!(key == "Null"))
            {
                return new TileId(TileIds.ParseTileKey(key));
            }

            return Null;
        }

        public static bool TryParse(string key, out TileId tileId)
        {
            // A null key counts as success and gives Null; the text 'Null' is not a digit string,
            // so it fails here.
            if (key == null)
            {
                tileId = Null;
                return true;
            }

            bool succeeded = TileIds.TryParseTileKey(key, out var parsed);
            tileId = (succeeded ? new TileId(parsed) : Null);
            return succeeded;
        }

        [Obsolete("Use Parse or TryParse")]
        public static TileId FromKey(string key)
        {
            return new TileId(TileIds.ParseTileKey(key));
        }

        public string ToKey()
        {
            // Null has no digits, so it prints as 'Null', which Parse reads back.
            if (id != 0)
            {
                return TileIds.ToTileKey(id);
            }

            return "Null";
        }

        public long Value
        {
            get
            {
                return id;
            }

            // The setter refuses 0, so Null cannot be assigned through it; Read depends on this.
            set
            {
                if (!TileIds.IsValidTileId(value))
                {
                    throw new ArgumentOutOfRangeException("value", value, null);
                }

                id = value;
            }
        }

        // Get the tile to the West of this tile. If West means adjusting the value
        // in the ones place, rounding back to the same digit. Every time your about to add
        // two to a number, just check if the number is odd or even.
        // If even, there's still room to reduce the two ones without affecting the next digit.
        // If odd, then you'll have to go up and check the number before it then return
        // back down checking as you go. Remember also that eventually you may have
        // the column 0 exactly, so going to the west will wrap back around to the
        // right and still just take off the last two digits that you added
        public TileId GetWest()
        {
            // The root is a single tile, so it is its own west and east neighbour.
            if (id == 1)
            {
                return this;
            }

            // Reading the level also validates the id and throws on Null. The loop decrements the
            // column bits, lowest level first: each bit is flipped, and the borrow stops at the
            // first bit that was 1. Example, level 2, column 2 (bits 10): bit 0 flips to 1 and the
            // borrow goes on, then bit 2 flips to 0 and it stops, giving column 1. Column 0 flips
            // every bit and wraps to the last column.
            short levelOfDetail = TileIds.GetTileLevelOfDetail(Value);
            long remaining = id;
            long result = id;
            for (int i = 0; i < levelOfDetail; i++)
            {
                result ^= 1L << i * 2;
                if ((remaining & 1) != 0L)
                {
                    break;
                }

                remaining >>= 2;
            }

            return new TileId
            {
                id = result
            };
        }

        public TileId GetEast()
        {
            if (id == 1)
            {
                return this;
            }

            // Increments with carry, which ends at the first flipped bit that was 0; column 01
            // becomes 10, and the last column wraps to 0.
            short levelOfDetail = TileIds.GetTileLevelOfDetail(Value);
            long remaining = id;
            long result = id;
            for (int i = 0; i < levelOfDetail; i++)
            {
                result ^= 1L << i * 2;
                if ((remaining & 1) == 0L)
                {
                    break;
                }

                remaining >>= 2;
            }

            return new TileId
            {
                id = result
            };
        }

        public TileId GetNorth()
        {
            // Row 0 is the top, so north decrements the row bits with the same borrow rule. On the
            // top row every row bit is 0 and Null comes back; the root also gives Null because the
            // loop does not run.
            short levelOfDetail = TileIds.GetTileLevelOfDetail(Value);
            long remaining = id;
            long result = id;
            for (int i = 0; i < levelOfDetail; i++)
            {
                result ^= 1L << i * 2 + 1;
                if ((remaining & 2) != 0L)
                {
                    return new TileId
                    {
                        id = result
                    };
                }

                remaining >>= 2;
            }

            return Null;
        }

        public TileId GetSouth()
        {
            // South increments the row; from the bottom row, where every row bit is 1, it returns
            // Null instead of wrapping.
            short levelOfDetail = TileIds.GetTileLevelOfDetail(Value);
            long remaining = id;
            long result = id;
            for (int i = 0; i < levelOfDetail; i++)
            {
                result ^= 1L << i * 2 + 1;
                if ((remaining & 2) == 0L)
                {
                    return new TileId
                    {
                        id = result
                    };
                }

                remaining >>= 2;
            }

            return Null;
        }

        public TileId GetParent()
        {
            if (TileIds.TryGetParentTileId(id, out var parentValue))
            {
                return new TileId(parentValue);
            }

            return Null;
        }

        public bool TryGetParent(out TileId parent)
        {
            bool result = TileIds.TryGetParentTileId(id, out var parentValue);
            // The value is assigned without validation, so the root's parent value 0 comes back as
            // Null alongside false.
            parent = new TileId
            {
                id = parentValue
            };
            return result;
        }

        public bool TryGetChildren(out TileId[] children)
        {
            // Level 23 is the deepest level TileIds encodes, so its tiles have no children.
            if (id != 1 && TileIds.GetTileLevelOfDetail(id) >= 23)
            {
                children = null;
                return false;
            }

            {
                // Each child adds one digit: +1 is one column east, +2 one row south, +3 both, so
                // the root 1 gives ids 4 to 7.
                long firstChild = id << 2;
                children = new TileId[4]
                {
                    new TileId(firstChild),
                    new TileId(firstChild + 1),
                    new TileId(firstChild + 2),
                    new TileId(firstChild + 3)
                };
            }

            return true;
        }

        public bool IsParentOf(TileId tileId)
        {
            return TileIds.IsParentTileId(id, tileId.id);
        }

        /// <summary>
        /// Returns true if this tile is the parent of any of the given ids; an empty sequence gives
        /// false.
        /// </summary>
        public bool IsParentOf(IEnumerable<TileId> tileIds)
        {
            if (tileIds == null)
            {
                throw new ArgumentNullException("tileIds");
            }

            foreach (TileId tileId in tileIds)
            {
                if (TileIds.IsParentTileId(id, tileId.id))
                {
                    return true;
                }
            }

            return false;
        }

        public override string ToString()
        {
            return ToKey();
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is TileId)
            {
                return Equals((TileId)obj);
            }

            return false;
        }

        public bool Equals(TileId other)
        {
            return id == other.id;
        }

        public static bool operator ==(TileId left, TileId right)
        {
            return left.id == right.id;
        }

        public static bool operator !=(TileId left, TileId right)
        {
            return left.id != right.id;
        }

        public void Write(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The getter does no validation, so Null writes 0.
            writer.Write(Value);
        }

        public void Read(BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            long storedValue = reader.ReadInt64();
            // Zero goes straight into the field because the Value setter rejects it; every other
            // value goes through the setter and throws if invalid.
            if (storedValue == 0)
            {
                id = storedValue;
            }
            else
            {
                Value = storedValue;
            }
        }
    }
}
