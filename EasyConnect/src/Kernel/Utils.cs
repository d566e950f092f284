namespace EasyConnect.Utils
{
    //CgiCtrl.PortForwardingAndServices.cs引用的命名空间，内核目前没有用到其中的类型
}
