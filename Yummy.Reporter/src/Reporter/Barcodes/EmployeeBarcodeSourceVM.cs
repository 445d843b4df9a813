/*
 * Barcode source named for employee ID cards; each call returns a new one-element array with a
 * single Code128 scancode built from the input string "123".
 */
using System.Collections.Generic;
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public class EmployeeBarcodeSourceVM : IBarcodeSource
    {
        public string Name => "Employee ID card";

        public IEnumerable<Scancode> GetBarcodes()
        {

            return new Scancode[] { new Scancode(BarcodeType.Code128,inputString: "123") };
        }
    }
}
