using System.IO.Ports;
using System.Windows.Forms;

namespace TranxDecoderSimulator
{
    /// <summary>
    /// Lists the serial ports this machine has, as the COM port and cell port lists see them.
    /// </summary>
    public class frmListPorts : Form
    {
        private readonly ListBox lbPorts = new ListBox { Name = "lbPorts", Dock = DockStyle.Fill };

        public frmListPorts()
        {
            Text = "Serial ports";
            ClientSize = new System.Drawing.Size(240, 200);
            Controls.Add(lbPorts);
            lbPorts.Items.AddRange(SerialPort.GetPortNames());
        }
    }
}
