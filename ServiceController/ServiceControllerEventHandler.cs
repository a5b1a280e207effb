namespace ServiceController
{
    // SERVIVECONTROLLER EVENT_HANDLER

    public delegate void ServiceControllerEventHandler(object sender, ServiceControllerEventArgs e);
   
}
