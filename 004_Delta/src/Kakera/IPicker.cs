/*
 * Internal contract for showing a picker with a title, an output file name and a maximum size.
 */
using UnityEngine;

namespace Kakera
{
    interface IPicker
    { 
        void Show(string title, string outputFileName, int maxSize);
    }
}
