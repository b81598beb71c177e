using AlbeLix.Helper;
using MinoDor.Model.TipScreen;
using DrabeRex;
using System.Windows;

namespace MinoDor.View.Controls.TipScreen
{
}
