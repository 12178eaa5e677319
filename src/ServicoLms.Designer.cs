namespace br.ixvanor.produto.servicos
{
    using System.ComponentModel;

    partial class ServicoLms
    {
        private IContainer components = null;    

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.ServiceName = "Service1";
        }
    }
}
