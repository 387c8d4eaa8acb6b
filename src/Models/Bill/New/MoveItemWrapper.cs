/*
 * Bundles one MoveItem with its serial-number and sub-ident lists so they travel together as one
 * unit.
 */
using System.Collections.Generic;

namespace VetWebApi.Models.Bill.New
{
    public class MoveItemWrapper
    {
        public MoveItem moveItem { get; set; }
        public IEnumerable<MoveItemSerialNo> moveItemSerialNoList { get; set; }
        public IEnumerable<MoveItemSubIdent> moveItemSubIdentList { get; set; }

        /// <summary>
        /// The parameterless form leaves all three members null, for use by deserializers.
        /// </summary>
        public MoveItemWrapper()
        {
        }
        /// <summary>
        /// Stores the given references as they are, without copying or enumerating the sequences.
        /// </summary>
        public MoveItemWrapper(MoveItem moveItem, IEnumerable<MoveItemSerialNo> moveItemSerialNoList, IEnumerable<MoveItemSubIdent> moveItemSubIdentList)
        {
            this.moveItem = moveItem;
            this.moveItemSerialNoList = moveItemSerialNoList;
            this.moveItemSubIdentList = moveItemSubIdentList;
        }
    }
}
