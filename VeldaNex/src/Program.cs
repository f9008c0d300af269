using System;
using System.ServiceProcess;

namespace VeldaNex {

    class Program {
        static void Main(String[] args) {
            ServiceBase.Run(new DaldeVikModuleService());
        }
    }
}
