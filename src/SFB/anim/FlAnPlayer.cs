/*
 * Holds one instance's playback state for a FlAn: a main playhead, one playhead per inner
 * sequence, and variable values. Every playhead shares the animation's frame-total table and wraps
 * to frame 0 after its last frame. Advancing is gated on AnimationAccumulator.shouldUpdate, so
 * frames step only on updates where that flag is set.
 */
using System.Collections.Generic;
using SFB.tools;

namespace SFB.anim
{
	public class FlAnPlayhead {
		public int frame = 0;
		public string name = "";
		public string sequence = "";
		public Dictionary<string, int> framesTotalLookup;
		
		public FlAnPlayhead(string name, string sequence, Dictionary<string, int> framesTotalLookup) {
			this.name = name;
			// Inner sequence keys combine both names; name "head" with sequence "blink" gives
			// "head_blink".
			this.sequence = name + "_" + sequence;
			this.framesTotalLookup = framesTotalLookup;
		}
		public FlAnPlayhead(string sequence, Dictionary<string, int> framesTotalLookup) {
			this.sequence = sequence;
			this.framesTotalLookup = framesTotalLookup;
		}
		
		public void NextFrame() {
			// A null sequence parks the playhead where it is.
			if (sequence != null) {
				frame++;
				// Wraps around: with a total of 10, frame 9 steps to 10 and then resets to 0.
				if (frame >= framesTotalLookup[sequence]) {
					frame = 0;
				}
			}
		}
	}
	
	public class FlAnPlayer
	{
		public FlAnPlayhead mainPlayhead;
		public Dictionary<string, int> variables;
		public Dictionary<string, FlAnPlayhead> innerPlayheads;
		public List<FlAnPlayhead> innerPlayheadsList;
		
		public bool IsOnLastFrame {
			// With a total of 10 frames, this is true at frame 9.
			get { return mainPlayhead.frame == mainPlayhead.framesTotalLookup[mainPlayhead.sequence]-1; }
		}
		
		public FlAnPlayer() {
		}
		
		public void SetVariable(string name, int num) {
			variables[name] = num;
		}
		
		public void SetInnerSequence(string innerName, string sequence) {
			SetInnerSequence(innerName, sequence, 0);
		}
		
		public void SetInnerSequence(string innerName, string sequence, int frame) {
			FlAnPlayhead playhead = innerPlayheads[innerName];
			// Passing null stops this inner playhead; otherwise the name is prefixed to match the
			// frame-table key.
			playhead.sequence = (sequence == null) ? null : playhead.name + "_" + sequence;
			// The frame is not checked against the sequence's total.
			playhead.frame = frame;
		}
		
		public void SetInnerFrame(string innerName, int frame) {
			innerPlayheads[innerName].frame = frame;
		}

		public int GetInnerFrame(string innerName) {
			return innerPlayheads[innerName].frame;
		}
		
		public void SetSequence(string sequence) {
			SetSequence(sequence, 0);
		}
		
		public void SetSequence(string sequence, int frame) {
			// The main playhead uses the sequence name as given, without a prefix.
			mainPlayhead.sequence = sequence;
			mainPlayhead.frame = frame;
		}
		
		public void SetFrame(int frame) {
			mainPlayhead.frame = frame;
		}
		
		public void NextFrameAll() {
			if (AnimationAccumulator.shouldUpdate) {
				mainPlayhead.NextFrame();
				// Iterates the list rather than the dictionary to reach every inner playhead in a
				// fixed order.
				for (int n = 0; n < innerPlayheadsList.Count; n++) {
					innerPlayheadsList[n].NextFrame();
				}
			}
		}
		
		public void NextFrameInner(string innerName) {
			if (AnimationAccumulator.shouldUpdate) {
				innerPlayheads[innerName].NextFrame();
			}
		}
	}
}
