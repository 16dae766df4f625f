/*
 * Builds a fixed-size dialog in code. It shows the state of each registered external interface and
 * the running modes of DRV1 and DRV2. Two check boxes switch those outputs through SwitchOutput,
 * and the status label reports each result.
 */
using IXVOTRA.BLL.Controller;
using IXVOTRA.BLL.ExtInterface;

namespace IXVOTRA.BLL.Test
{
    /// <summary>
    /// Test dialog of the external interfaces: lists the registered interfaces and switches the
    /// outputs DRV1 and DRV2, which the caller holds the service suspended for.
    /// </summary>
    public class ExtendInterfaceTestForm : Form
    {
        private readonly ListBox lstInterfaces = new ListBox { Location = new Point(12, 12), Size = new Size(360, 100) };
        private readonly CheckBox chbDRV1 = new CheckBox { Text = "DRV1", Location = new Point(12, 124), AutoSize = true };
        private readonly CheckBox chbDRV2 = new CheckBox { Text = "DRV2", Location = new Point(120, 124), AutoSize = true };
        private readonly Label lblStatus = new Label { Location = new Point(12, 156), Size = new Size(360, 20) };

        public ExtendInterfaceTestForm(BaseController controller)
        {
            Text = "External Interfaces";
            ClientSize = new Size(384, 188);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Controls.AddRange(new Control[] { lstInterfaces, chbDRV1, chbDRV2, lblStatus });
            foreach (var i in ExtendInterfaceService.Instance.Interfaces)
                lstInterfaces.Items.Add($"{i.Name}: {(i.IsRunning ? "running" : "stopped")}");
            var service = ExtendInterfaceService.Instance;
            lstInterfaces.Items.Add($"{service.DRV1.Name}: {service.DRV1.RunningMode.Mode}");
            lstInterfaces.Items.Add($"{service.DRV2.Name}: {service.DRV2.RunningMode.Mode}");
            // The boxes take the outputs' current state before the handlers are attached, so this
            // setup does not trigger a switch.
            chbDRV1.Checked = service.DRV1.IsOn;
            chbDRV2.Checked = service.DRV2.IsOn;
            chbDRV1.CheckedChanged += (s, e) => SwitchOutput(service.DRV1, chbDRV1);
            chbDRV2.CheckedChanged += (s, e) => SwitchOutput(service.DRV2, chbDRV2);
        }

        private void SwitchOutput(DOInterface output, CheckBox box)
        {
            // When a refused switch puts the box back, CheckedChanged is raised a second time.
            // This check stops that second event, so Switch is not called again for the reset.
            if (box.Checked == output.IsOn) return;
            bool done = output.Switch(box.Checked);
            // For example, "DRV1 on: refused" when Switch returns false.
            lblStatus.Text = $"{output.Name} {(box.Checked ? "on" : "off")}: {(done ? "done" : "refused")}";
            // After a refusal, the box is set back to the output's real state.
            if (!done) box.Checked = output.IsOn;
        }
    }
}
