/*
 * Adds a new demo sequence, built from the stored name, to the demo control of the environment's
 * controls. m_name is set only through Copy, which Clone uses; there is no constructor taking a
 * name. Execute does not refresh any view.
 */
using DALDAREL.Data.Controls;
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;

namespace DALDAREL.Commands.Controls.Demos
{
    public sealed class AddDemo : EditAction
    {
        public override string TypeName =>
            "AddDemo";

        public override ActionKind ActionType =>
            ActionKind.Edit;

        public override string GenerateDescription(MainViewModel i_environment)
        {
            // Builds the text shown for this action, e.g. "Add Demo Intro" for the name "Intro"; a
            // null name leaves just "Add Demo ".
            string res = "Add Demo " + m_name;
            return res;
        }

        public override void Clear() => m_name = "";

        public override void Copy(EditAction i_src)
        {
            Clear();

            var src = (AddDemo)i_src;

            m_name = src.m_name;
        }

        public override EditAction Clone()
        {
            var rv = new AddDemo();
            rv.Copy(this);
            return rv;
        }

        public override void Execute(MainViewModel i_environment)
        {
            var controls = i_environment.WEControls;
            // Each Execute creates a new DemoSequence, so running it twice adds two demos with the
            // same name.
            controls.DemoControl.AddDemo(new DemoSequence(m_name));
        }


        //members
        private string m_name;

    }
}
