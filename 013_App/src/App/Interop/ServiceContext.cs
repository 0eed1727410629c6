/*
 * Holds fifteen values that are passed in once through the constructor and returns each one
 * through a numbered accessor, Slot01 to Slot15. Eleven of the values are strings, the twelfth is
 * an IGanttControl and the last three are plain objects. Every field is readonly and there are no
 * setters, so the values are fixed for the life of the instance. Nothing is checked, so null
 * arguments are stored and later returned exactly as given.
 */
namespace App.Interop
{
    internal class ServiceContext 
    {
        readonly string slot01;
        readonly string slot02;
        readonly string slot03;
        readonly string slot04;
        readonly string slot05;
        readonly string slot06;
        readonly string slot07;
        readonly string slot08;
        readonly string slot09;
        readonly string slot10;
        readonly string slot11;
        /// <summary>
        /// This field holds position twelve, and its accessor is Slot12, even though the field
        /// itself is not named slot12.
        /// </summary>
        readonly IGanttControl ganttControl;
        readonly object slot13;
        readonly object slot14;
        readonly object slot15;

        /// <summary>
        /// Arguments map to fields by position: valueNN goes to slotNN, and gantt, the twelfth
        /// parameter, goes to ganttControl. Swapping two of the eleven string arguments still
        /// compiles, because they all share one type.
        /// </summary>
        public ServiceContext(string value01,string value02,string value03,string value04,string value05,string value06,string value07,string value08,string value09,string value10,string value11,IGanttControl gantt,object value13,object value14,object value15)
        {
            slot01 = value01;
            slot02 = value02;
            slot03 = value03;
            slot04 = value04;
            slot05 = value05;
            slot06 = value06;
            slot07 = value07;
            slot08 = value08;
            slot09 = value09;
            slot10 = value10;
            slot11 = value11;
            ganttControl = gantt;
            slot13 = value13;
            slot14 = value14;
            slot15 = value15;
        }

        public string Slot01()
        {
            return slot01;
        }

        public string Slot02()
        {
            return slot02;
        }

        public string Slot03()
        {
            return slot03;
        }

        public string Slot04()
        {
            return slot04;
        }

        public string Slot05()
        {
            return slot05;
        }

        public string Slot06()
        {
            return slot06;
        }

        public string Slot07()
        {
            return slot07;
        }

        public string Slot08()
        {
            return slot08;
        }

        public string Slot09()
        {
            return slot09;
        }

        public string Slot10()
        {
            return slot10;
        }

        public string Slot11()
        {
            return slot11;
        }

        public IGanttControl Slot12()
        {
            return ganttControl;
        }

        /// <summary>
        /// Slot13 to Slot15 return object, so callers must cast the result to the type they expect.
        /// </summary>
        public object Slot13()
        {
            return slot13;
        }

        public object Slot14()
        {
            return slot14;
        }

        public object Slot15()
        {
            return slot15;
        }
    }
}
