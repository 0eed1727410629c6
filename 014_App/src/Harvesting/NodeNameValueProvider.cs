/*
 * Lists node names from a container's dhz references for a choice list, sorted, with an optional
 * null entry placed first.
 */
using Factories;
using System;
using System.Collections.Generic;
using Elements;
using x;
    
namespace Harvesting { 
    
    internal class NodeNameValueProvider : IValueLookup
    { 
        private bool acceptsAnyNode;
        private string nullEntry; 
        public NodeNameValueProvider(string nullEntry, bool acceptsAnyNode) { this.nullEntry = nullEntry; this.acceptsAnyNode = acceptsAnyNode; } 
        
        /// <summary>
        /// A null container gives null. With acceptsAnyNode, every reference's InstanceName is
        /// listed. Otherwise references with no EuL station are skipped, as are those whose
        /// Euk.bS() is the default NodeInputLogicType. The remaining ones are listed by the
        /// station's name when its Ctu container's cR() is true, and by the reference's own name
        /// otherwise.
        /// </summary>
        public string[] GetValuesUnder(ElementContainer container) { 
            if (container == null) 
                return null; 
            
            var names = new List<string>();
            
            for (int index = 1; index <= container.dhz.Count; index++) { 
                ExtraReference reference = container.dhz[index - 1]; 
                
                if (acceptsAnyNode) {
                    names.Add(reference.InstanceName);
                    continue;
                }
                
                var station = reference.EuL;
                
                if (station == null)
                    continue;
                
                if (reference.Euk.bS() != default(Dorvetec.DorvetecEnums.NodeInputLogicType)) { 
                    if (((ElementContainer)station.Ctu).cR())
                        names.Add(station.InstanceName); 
                    else 
                        names.Add(reference.InstanceName); 
                } 
            } 
            
            names.Sort();
            
            if (nullEntry != null) 
                names.Insert(0, nullEntry); 
            
            return names.ToArray(); 
        
        } 
    } 
}
