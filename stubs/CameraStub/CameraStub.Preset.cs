/*
 * Stand-in for a network camera, not a rebuilt camera: the initial values of the settings the
 * Preset program keeps on the camera through admin/-set- and reads back through info.cgi (the key
 * list is in the README): eight empty preset slots, the home position, the preset tour switched
 * off, the view restriction's limits (c.1.view.restriction itself is off in Defaults) and the
 * video series. ResetValues adds them to Defaults.
 */
using System.Linq;

namespace Selnevel.Stubs
{
    public sealed partial class CameraStub
    {
        // One preset slot with nothing set, as the program writes a cleared slot (but camera 1).
        const string EmptyPreset = "apply=0 name= name.ml= camera=1 pan= tilt= zoom= shade.auto=0 shade.param=0 wb=0 wb.rgain=255 "
            + "wb.bgain=255 brightness=0 focus=0 focus.value=0";

        static readonly string PresetDefaults = "p.count=8 "
            + string.Concat(Enumerable.Range(1, 8).SelectMany(n => EmptyPreset.Split(' ').Select(f => "p." + n + "." + f + " ")))
            + "h.pan=0 h.tilt=-45 h.zoom=60 h.shade.auto=0 h.shade.param=0 h.wb=0 h.wb.rgain=255 h.wb.bgain=255 h.brightness=0 h.focus=0 h.focus.value=0 "
            + "tour.auto=0 tour.schedule= tour.times=0 tour.start.hour=0 tour.start.minute=0 tour.stop.hour=0 tour.stop.minute=0 "
            + "c.1.view.restriction.top=1000 c.1.view.restriction.bottom=-9000 c.1.view.restriction.left=-17000 "
            + "c.1.view.restriction.right=17000 c.1.view.restriction.tele=100 c.1.view.restriction.wide=6000 video.series=H264";
    }
}
