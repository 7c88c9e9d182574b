/*
 * Moves an object through a tile grid held as a byte array, stepping its position and velocity
 * several times per frame under one of five gravity modes chosen by the cell it is entering.
 * Update picks the step count and time scale and calls SimPhysics. SimPhysics reads the gravity
 * cell, flags which cell boundaries the next move crosses and tests for overlap with a block, then
 * runs FloorAbove and Walls in an order set by the gravity mode. Those two resolve the vertical
 * and horizontal axes by casting short rays, turning the hit object's name into a world index and
 * snapping scroll beside that cell. Positions use x as the column and y as the negated row, so the
 * grid spans x from 0 to worldWidth - 1 and y from 0 down to -worldHeight + 1.
 */
using UnityEngine;

/// <summary>
/// scroll, velocity and the contact flags persist between steps, so a flag set in one step can
/// still be read before it is recomputed in the next.
/// </summary>
public class MultiplayerPPhysics : MonoBehaviour {
	
    /// <summary>
    /// Simulated position, copied to the transform each step; (1, -1) is column 1, row 1.
    /// </summary>
    public Vector2 scroll = new Vector2(1f, -1f);
    /// <summary>
    /// Each step moves scroll by velocity * deltaTime * 10, so velocity.x = 3 with a step deltaTime
    /// of 0.004 moves 0.12 cells.
    /// </summary>
    public Vector2 velocity = new Vector2(0f, 0f);
    /// <summary>
    /// True when a solid cell or the bottom edge lies under the next position; the gravity 1
    /// ceiling jump reads it.
    /// </summary>
    public bool grounded;
    public bool hitleft;
    public bool hitright;
    /// <summary>
    /// Read by the gravity 0 jump before FloorAbove resets it, so that test sees the previous
    /// step's ceiling result.
    /// </summary>
    public bool hitabove;
    /// <summary>
    /// Read by index: 0 and 1 push left and right, 2 jumps away from the current floor, and 3 and 4
    /// push up and down when gravity is 2 or more; nothing in this class writes them.
    /// </summary>
    public bool[] inputs = new bool[5];
    /// <summary>
    /// 0 pulls down, 1 up, 2 left, 3 right; 4 applies no pull and lets inputs 0, 1, 3 and 4 drive
    /// both axes.
    /// </summary>
    public byte gravity;
    /// <summary>
    /// One byte per cell, indexed as column + row * worldWidth; non-zero cells count as solid for
    /// the ray checks. Refreshed from HandleWorld on each simulated frame.
    /// </summary>
    private byte[] world;
    /// <summary>
    /// Stays false on the first eligible frame, so stepping starts one frame after physics starts
    /// running.
    /// </summary>
    private bool simPhysics;
	public bool isgod;
	private HandleWorld hw;
	/// <summary>
	/// Halves the per-step time on slow frames to match the doubled step count.
	/// </summary>
	private float dtmul = 1f;
	
    protected virtual void Update() {
        hw = GameObject.Find("World").GetComponent<HandleWorld>();
        // Nothing runs until HandleWorld reports physics running, and an object named SamplePlayer
        // is never simulated.
        if (!(hw.physicsrunning && this.transform.name != "SamplePlayer")) return;
        
        if (simPhysics) {
			world = hw.world;
			dtmul = 1f;
			// Frames longer than 0.1 s switch to half-size steps.
			if (Time.deltaTime > 0.1f) {
				dtmul = 0.5f;
			}
			
			// Five steps of deltaTime / 4 cover 1.25 frame times; on a slow frame ten steps of
			// deltaTime / 8 cover the same span with smaller moves, e.g. deltaTime 0.2 gives ten
			// steps of 0.025 instead of five of 0.05.
			SimPhysics();
			SimPhysics();
			SimPhysics();
			SimPhysics();
			SimPhysics();
			if (Time.deltaTime > 0.1f) {			
				SimPhysics();
				SimPhysics();
				SimPhysics();
				SimPhysics();
				SimPhysics();
			}
        } else {
            simPhysics = true;
        }
    }

    /// <summary>
    /// GROUNDED CHECKING
    /// </summary>
    private void checkGrounded(float offset, float deltaTime, bool ingrounded, out bool grounded, long inindex, out long index) {
        // Probes straight down for 0.505 units from the next y (scroll.y + velocity.y * deltaTime
        // * 10), shifted sideways by offset. When ingrounded is already true it passes it and
        // inindex through, so of three chained calls the first probe that found ground supplies
        // the index. Only a non-zero cell counts as ground, and any exception inside the outer try
        // leaves grounded false.
        grounded = false;
        index = 0;
        if (!ingrounded) {
            Ray raygrounded = new Ray(new Vector3(scroll.x + offset, scroll.y + velocity.y * (deltaTime * 10), this.transform.position.z), new Vector3(0, -1, 0));
            try {
                RaycastHit raygroundedhit;
                if (Physics.Raycast(raygrounded, out raygroundedhit, 0.505f)) {
                    string thit = raygroundedhit.transform.gameObject.name;
                    // The index is whatever follows the first four characters of the hit object's
                    // name; a shorter name throws and lands in the outer catch.
                    string nthit = thit.Remove(0, 4);
                    try {
                        index = long.Parse(nthit);
                    } catch {
                        print(nthit);
                    }
                    if (world[index] != 0) {
                        grounded = true;
                    }
                }
            } catch {
            }
        } else {
            grounded = true;
            index = inindex;
        }

    }

    /// <summary>
    /// ABOVE CHECKING
    /// </summary>
    private void checkAbove(float offset, float deltaTime, bool incollision, out bool collision, long inindex, out long index) {
        // Same test as checkGrounded, but casting upward for 0.55 units to find a solid cell above
        // the next position.
        collision = false;
        index = 0;
        if (!incollision) {
            Ray rayabove = new Ray(new Vector3(scroll.x + offset, scroll.y + velocity.y * (deltaTime * 10), this.transform.position.z), new Vector3(0, 1, 0));
            try {
                RaycastHit rayabovehit;
                if (Physics.Raycast(rayabove, out rayabovehit, 0.55f)) {
                    string thit = rayabovehit.transform.gameObject.name;
                    string nthit = thit.Remove(0, 4);
                    try {
                        index = long.Parse(nthit);
                    } catch {
                        print(nthit);
                    }
                    if (world[index] != 0) {
                        collision = true;
                    }
                }
            } catch {
            }
        } else {
            collision = true;
            index = inindex;
        }

    }


    /// <summary>
    /// WALL CHECKING
    /// </summary>
    private void checkWall(float offset, float deltaTime, bool right, bool incollision, out bool collision, long inindex, out long index) {
        // Casts left or right from scroll; offset shifts the start vertically here, not sideways.
        // The chained-call pass-through matches checkGrounded.
        collision = false;
        index = 0;
        if (!incollision) {
            Ray raywall = new Ray(new Vector3(scroll.x, scroll.y + offset, this.transform.position.z), new Vector3(-1, 0, 0));
            if (right) {
                raywall = new Ray(new Vector3(scroll.x, scroll.y + offset, this.transform.position.z), new Vector3(1, 0, 0));
            }
            
            try {
                RaycastHit raywallhit;
                // Signed speed toward the probed side, so the ray grows with approach speed and
                // shrinks with speed away: velocity.x = 3 at deltaTime 0.004 gives 0.501 + 0.18 =
                // 0.681 to the right and 0.321 to the left.
                float useXVel = velocity.x;
                if (!right) {
                    useXVel = -useXVel;
                }
                if (Physics.Raycast(raywall, out raywallhit, 0.501f + ( useXVel * (deltaTime * 15)))) {
                    string thit = raywallhit.transform.gameObject.name;
                    string nthit = thit.Remove(0, 4);
                    try {
                        index = long.Parse(nthit);
                    } catch {
                        print(nthit);
                    }
                    if (world[index] != 0) {
                        collision = true;
                    }
                }
            } catch {
            }
        } else {
            collision = true;
            index = inindex;
            return;
        }

    }



    /// <summary>
    /// Resolves the vertical axis for one step and also applies the whole move, since scroll +=
    /// velocity happens here and not in Walls. It finds ground under the next position, moves, then
    /// reacts by gravity mode: snapping onto the block, jumping, dropping into gaps, or applying
    /// gravity or thrust when nothing is below. The same sequence then runs for the ceiling with up
    /// and down swapped. change carries the crossing bits from SimPhysics.
    /// </summary>
    private void FloorAbove(byte change) {

        // Same per-step time as SimPhysics and Walls, so all three predict the same next position.
        float deltaTime = Time.deltaTime / 4f * dtmul;
        long index = 0;
        grounded = false;
        // Probes the centre and ±0.499 across the width, only when falling or at rest under
        // downward gravity.
        if (velocity.y < 0 || (velocity.y == 0 && gravity == 0)) {
            checkGrounded(0, deltaTime, grounded, out grounded, index, out index);
            checkGrounded(0.499f, deltaTime, grounded, out grounded, index, out index);
            checkGrounded(-0.499f, deltaTime, grounded, out grounded, index, out index);
        }


        // The bottom row sits at y = -worldHeight + 1. Predicting past it, or resting exactly on
        // it under gravity 0 or 1, counts as ground; the index one past the last cell makes the
        // snap below give -floor((W*H + 1) / W) + 1 = -H + 1 for widths above 1.
        if (scroll.y + velocity.y * (deltaTime * 5) < -hw.worldHeight + 1 || (gravity < 2 && scroll.y + velocity.y * (deltaTime * 10) == -hw.worldHeight + 1)) {
            grounded = true;
            index = hw.worldWidth * hw.worldHeight + 1;
        }

        // The move is applied after the ground test on the predicted position, so the snap below
        // pulls back any overshoot.
        scroll += velocity * (deltaTime * 10);

        if (grounded) {
            if (gravity == 0) {
                // Stands one row above the hit cell: index 1234 in a 100-wide world is row 12, so
                // y becomes -11.
                scroll = new Vector2(scroll.x, -Mathf.Floor(index / hw.worldWidth) + 1);
                if (inputs[2] && !hitabove) {
                    velocity = new Vector2(velocity.x, 2.05f);
                } else {
                    velocity = new Vector2(velocity.x, 0);
                }
                grounded = false;
                // Re-probe only the centre. If it misses while crossing a column and both ±0.8
                // probes hit, solid cells flank an open one, so x snaps to the cell edge (+1 when
                // moving left), y dips 0.02 and horizontal speed stops, letting the object fall
                // in.
                checkGrounded(0, deltaTime, grounded, out grounded, index, out index);
                if (((change & 4) != 0) && (!grounded)) {
                    checkGrounded(0.8f, deltaTime, grounded, out grounded, index, out index);
                    if (grounded) {
                        grounded = false;
                        checkGrounded(-0.8f, deltaTime, grounded, out grounded, index, out index);
                        if (grounded) {
                            scroll = new Vector2(Mathf.Floor(scroll.x + (velocity.x * (deltaTime * 10))), scroll.y - 0.02f);
                            if (velocity.x < 0) {
                                scroll.x += 1;
                            }
                            velocity.x = 0;
                        }
                    }
                }
            } else if (gravity == 1) {
                // Under upward gravity a block below only stops vertical motion. vel0 is taken
                // before the stop; holding left or right with no wall that way and with vertical
                // speed before the stop moves x 0.02 toward the open side and rounds the next y up
                // to a whole row.
                bool vel0 = (velocity.y == 0);
                if (scroll.y != -Mathf.Floor(index / hw.worldWidth) + 1) {
                    scroll = new Vector2(scroll.x, -Mathf.Floor(index / hw.worldWidth) + 1);
                }
                velocity = new Vector2(velocity.x, 0);
                if (inputs[0]) {
                    hitleft = false;
                    checkWall(0,deltaTime,false,hitleft,out hitleft,index,out index);
                    if (!hitleft && !vel0) {
                        scroll.x -= 0.02f;
                        scroll.y = Mathf.Ceil(scroll.y + velocity.y * (deltaTime * 15));
                    }
                }
                if (inputs[1]) {
                    hitright = false;
                    checkWall(0,deltaTime,true,hitright,out hitright,index,out index);
                    if (!hitright && !vel0) {
                        scroll.x += 0.02f;
                        scroll.y = Mathf.Ceil(scroll.y + velocity.y * (deltaTime * 15));
                    }
                }
            } else {
                // Sideways and free modes: snap onto the block, and with inputs[4] held, no block
                // under the centre and a column crossing, align x with the column being entered
                // and dip y 0.025.
                scroll = new Vector2(scroll.x, -Mathf.Floor(index / hw.worldWidth) + 1);
                velocity = new Vector2(velocity.x, 0);
                if (inputs[4]) {
                    grounded = false;
                    checkGrounded(0, deltaTime, grounded, out grounded, index, out index);
                    if (!grounded) {
                        // Not on the bottom world edge (y = -height + 1), which has no column to
                        // step into.
                        if (((change & 4) != 0) && velocity.x > 0 && scroll.y > -hw.worldHeight + 1) {
                            // Moving right from 4.9 toward 5.02 gives ceil 6, then -1, so x = 5;
                            // moving left from 5.1 toward 4.98 gives floor 4, then +1, also 5.
                            scroll.x = Mathf.Ceil(scroll.x + velocity.x * (deltaTime * 15));
                            if (gravity > 1) {
                                scroll.x += -1;
                            }
                            scroll.y -= 0.025f;
                        } else if (((change & 4) != 0) && velocity.x < 0 && scroll.y > -hw.worldHeight + 1) {
                            scroll.x = Mathf.Floor(scroll.x + velocity.x * (deltaTime * 15));
                            if (gravity > 1) {
                                scroll.x += 1;
                            }
                            scroll.y -= 0.025f;
                        }
                    }
                }
            }
        } else {
            // Fall adds -0.024 per step at deltaTime 0.004 until speed reaches -5; the check comes
            // before the add, so speed can end just past -5.
            if (gravity == 0) {
                if (velocity.y > -5) {
                    velocity += new Vector2(0, -0.6f * (deltaTime * 10));
                }
            } else if (gravity > 1 && inputs[3]) {
                // Thrust fades as speed nears the cap: the factor 1 - vy / 3.2 is 1 at rest
                // (+0.032 per step at deltaTime 0.004) and 0.5 at 1.6, and speed at 3 or more is
                // clamped to 3.
                if (velocity.y < 3) {
                    velocity += new Vector2(0, 0.8f * (1 - velocity.y / 3.2f) * (deltaTime * 10));
                } else {
                    velocity = new Vector2(velocity.x, 3);
                }
                // Stops downward motion that would carry past the bottom row.
                if (velocity.y < 0 && scroll.y + velocity.y * (deltaTime * 10) < -hw.worldHeight + 1) {
                    velocity.y = 0;
                }
            }
        }


        // Ceiling phase, mirroring the ground phase: probe upward when rising or at rest under
        // upward gravity.
        hitabove = false;
        if (velocity.y > 0 || (velocity.y == 0 && gravity == 1)) {
            checkAbove(0, deltaTime, hitabove, out hitabove, index, out index);
            checkAbove(0.499f, deltaTime, hitabove, out hitabove, index, out index);
            checkAbove(-0.499f, deltaTime, hitabove, out hitabove, index, out index);
        }


        // The top row is y = 0; the index -worldWidth snaps through -floor(-W / W) - 1 to y = 0.
        if (scroll.y + velocity.y * (deltaTime * 5) > 0 || (gravity < 2 && scroll.y + velocity.y * (deltaTime * 10) == 0)) {
            hitabove = true;
            index = (short)(0 - hw.worldWidth);
        }

        if (hitabove) {
            if (gravity == 1) {
                // Stands one row below the hit cell: index 1234 at width 100 gives y = -13.
                scroll = new Vector2(scroll.x, -Mathf.Floor(index / hw.worldWidth) - 1);
                // Under upward gravity the ceiling is the floor, so this jumps downward, refused
                // while a block is also under the next position.
                if (inputs[2] && !grounded) {
                    velocity = new Vector2(velocity.x, -2.05f);
                } else {
                    velocity = new Vector2(velocity.x, 0);
                }
                hitabove = false;
                // Same one-cell gap test as the ground branch, nudging y up 0.02 to enter the gap
                // above.
                checkAbove(0, deltaTime, hitabove, out hitabove, index, out index);
                if (((change & 4) != 0) && (!hitabove)) {
                    checkAbove(0.8f, deltaTime, hitabove, out hitabove, index, out index);
                    if (hitabove) {
                        hitabove = false;
                        checkAbove(-0.8f, deltaTime, hitabove, out hitabove, index, out index);
                        if (hitabove) {
                            scroll = new Vector2(Mathf.Floor(scroll.x + (velocity.x * (deltaTime * 10))), scroll.y + 0.02f);
                            if (velocity.x < 0) {
                                scroll.x += 1;
                            }
                            velocity.x = 0;
                        }
                    }
                }
            } else if (gravity == 0) {
                // Under downward gravity a ceiling hit stops vertical motion and treats held left
                // or right as the gravity 1 floor branch does.
                bool vel0 = (velocity.y == 0);
                if (scroll.y != -Mathf.Floor(index / hw.worldWidth) - 1) {
                    scroll = new Vector2(scroll.x, -Mathf.Floor(index / hw.worldWidth) - 1);
                }
                velocity = new Vector2(velocity.x, 0);
                if (inputs[0]) {
                    hitleft = false;
                    checkWall(0,deltaTime,false,hitleft,out hitleft,index,out index);
                    if (!hitleft && !vel0) {
                        scroll.x -= 0.02f;
                        scroll.y = Mathf.Ceil(scroll.y + velocity.y * (deltaTime * 15));
                    }
                }
                if (inputs[1]) {
                    hitright = false;
                    checkWall(0,deltaTime,true,hitright,out hitright,index,out index);
                    if (!hitright && !vel0) {
                        scroll.x += 0.02f;
                        scroll.y = Mathf.Ceil(scroll.y + velocity.y * (deltaTime * 15));
                    }
                }
            } else {
                // Mirror of the sideways ground branch with inputs[3]: moving right from 4.9
                // toward 5.02 floors to 5, moving left from 5.1 toward 4.98 ceils to 5, and y
                // rises 0.025.
                scroll = new Vector2(scroll.x, -Mathf.Floor(index / hw.worldWidth) - 1);
                velocity = new Vector2(velocity.x, 0);
                if (inputs[3]) {
                    hitabove = false;
                    checkAbove(0, deltaTime, hitabove, out hitabove, index, out index);
                    if (!hitabove) {
                        if (((change & 4) != 0) && velocity.x > 0 && scroll.y < 0) {
                            scroll.x = Mathf.Floor(scroll.x + velocity.x * (deltaTime * 15));
                            scroll.y += 0.025f;
                        } else if (((change & 4) != 0) && velocity.x < 0 && scroll.y < 0) {
                            scroll.x = Mathf.Ceil(scroll.x + velocity.x * (deltaTime * 15));
                            scroll.y += 0.025f;
                        }
                    }
                }
            }
        } else {
            // Upward fall under gravity 1, adding 0.6 * deltaTime * 10 until speed reaches 5.
            if (gravity == 1) {
                if (velocity.y < 5) {
                    velocity += new Vector2(0, 0.6f * (deltaTime * 10));
                }
            } else if (gravity > 1 && inputs[4]) {
                // Downward thrust mirrors the upward one: eased by 1 - |vy| / 3.2 and clamped at
                // -3.
                if (velocity.y > -3) {
                    velocity += new Vector2(0, -0.8f * (1f - (-velocity.y / 3.2f)) * (deltaTime * 10));
                } else {
                    velocity = new Vector2(velocity.x, -3);
                }
                if (velocity.y < 0 && scroll.y + velocity.y * (deltaTime * 10) > 0) {
                    velocity.y = 0;
                }
            }
        }
    }





    /// <summary>
    /// SIDEWAYS GRAVITY
    /// </summary>

    private void Walls(byte change) {
        // Resolves the horizontal axis for one step without moving the object; it only changes
        // velocity and snaps scroll. The left side runs fully, then index and isHit are reset and
        // the right side repeats the steps mirrored. isHit marks contact with the world edge, not
        // a block, so the snaps that use index are skipped.
        float deltaTime = Time.deltaTime / 4f * dtmul;
        long index = 0;
        hitleft = false;
        bool isHit = false;
        // Probes the centre and ±0.499 vertically when moving left, or at rest when gravity pulls
        // left or inputs 0 or 2 are held.
        if (velocity.x < 0 || (velocity.x == 0 && (gravity == 2 || inputs[0] || inputs[2]))) {
            checkWall(0, deltaTime, false, hitleft, out hitleft, index, out index);
            checkWall(0.499f, deltaTime, false, hitleft, out hitleft, index, out index);
            checkWall(-0.499f, deltaTime, false, hitleft, out hitleft, index, out index);
        }
        // Left edge at x = 0, checked against half a step's move.
        if (scroll.x + velocity.x * (deltaTime * 5) <= 0) {
            velocity.x = 0;
            scroll.x = 0;
            isHit = true;
            hitleft = true;
        }


        if (hitleft) {
            if (gravity < 2 || gravity == 4) {
                if (!isHit) {
                    velocity = new Vector2(0, velocity.y);
                    // Stands one column right of the hit cell: index 1234 at width 100 is column
                    // 34, so x becomes 35.
                    scroll = new Vector2(index % hw.worldWidth + 1, scroll.y);
                    // Pushing into the wall when the centre probe misses while crossing a row
                    // moves x 0.02 past it and snaps y to the whole row being passed: -3.9 moving
                    // down to -4.02 gives floor + 1 = -4, and -4.1 moving up to -3.98 gives ceil -
                    // 1 = -4.
                    if (inputs[0]) {
                        hitleft = false;
                        checkWall(0, deltaTime, false, hitleft, out hitleft, index, out index);
                        if (!hitleft) {
                            if ((change & 1) != 0) {
                                scroll.x -= 0.02f;
                                scroll.y = Mathf.Floor(scroll.y + velocity.y * (deltaTime * 15)) + 1;
                            } else if ((change & 2) != 0) {
                                scroll.x -= 0.02f;
                                scroll.y = Mathf.Ceil(scroll.y + velocity.y * (deltaTime * 15)) - 1;
                            }
                        }
                    }
                }
            } else if (gravity == 2) {
                // Under leftward gravity the left wall is the floor: snap to it and jump right
                // with inputs[2] unless hitright, which still holds the previous step's value
                // here.
                if (!isHit) {
                    scroll = new Vector2(index % hw.worldWidth + 1, scroll.y);
                }
                if (inputs[2] && !hitright) {
                    velocity = new Vector2(2.05f, velocity.y);
                } else {
                    velocity = new Vector2(0, velocity.y);
                }

                hitleft = false;
                checkWall(0, deltaTime, false, hitleft, out hitleft, index, out index);
                // Same one-cell gap test as FloorAbove, run when a row is being crossed, probing
                // at ±0.8 vertically.
                if (((change & 1) != 0) || ((change & 2) != 0)) {
                    if (!hitleft) {
                        checkWall(0.8f, deltaTime, false, hitleft, out hitleft, index, out index);
                        if (hitleft) {
                            hitleft = false;
                            checkWall(-0.8f, deltaTime, false, hitleft, out hitleft, index, out index);
                            if (hitleft) {
                                // movingDown is taken before vy is cleared, and with vy already 0
                                // the snap is floor(scroll.y), raised by one when not moving down.
                                bool movingDown = velocity.y < 0;
                                velocity.y = 0;
                                scroll = new Vector2(scroll.x - 0.02f, Mathf.Floor(scroll.y + velocity.y * (deltaTime * 10)));
                                if (!movingDown) {
                                    scroll.y += 1;
                                }
                            }
                        }
                    }
                }
            } else {
                // Under rightward gravity a left wall is a ceiling: snap unless at the edge, stop
                // horizontal motion, and with inputs 3 or 4 and the cell that way free, round x up
                // and move y 0.02, only if there was horizontal speed before the stop.
                bool vel0 = (velocity.x == 0);
                if (scroll.x != index % hw.worldWidth + 1 && !isHit) {
                    scroll = new Vector2(index % hw.worldWidth + 1, scroll.y);
                }
                velocity = new Vector2(0, velocity.y);
                if (inputs[3]) {
                    hitabove = false;
                    checkAbove(0, deltaTime, hitabove, out hitabove, index, out index);
                    if (!hitabove && !vel0) {
                        scroll.x = Mathf.Ceil(scroll.x + velocity.x * (deltaTime * 15));
                        scroll.y += 0.02f;
                    }
                }
                if (inputs[4]) {
                    grounded = false;
                    checkGrounded(0, deltaTime, grounded, out grounded, index, out index);
                    if (!grounded && !vel0) {
                        scroll.x = Mathf.Ceil(scroll.x + velocity.x * (deltaTime * 15));
                        scroll.y -= 0.02f;
                    }
                }
            }
        } else {
            // Leftward fall under gravity 2, adding -0.6 * deltaTime * 10 until speed reaches -5.
            if (gravity == 2) {
                if (velocity.x > -5) {
                    velocity += new Vector2(-0.6f * (deltaTime * 10), 0);
                }
            } else if (gravity < 2 || gravity == 4) {
                // Walking thrust mirrors the vertical one: eased by 1 - |vx| / 3.2 and clamped at
                // -3.
                if (inputs[0]) {
                    if (velocity.x > -3) {
                        velocity += new Vector2(-0.8f * (1 - -velocity.x / 3.2f) * (deltaTime * 10), 0);
                    } else {
                        velocity = new Vector2(-3, velocity.y);
                    }
                }
            }
        }
        // Reset so the right side inherits neither the left side's cell nor its edge flag.
        index = 0;
        isHit = false;

        hitright = false;
        // Right-side probes, run when moving right or at rest with gravity 3 or inputs 1 or 2
        // held.
        if (velocity.x > 0 || (velocity.x == 0 && (gravity == 3 || inputs[1] || inputs[2]))) {
            checkWall(0, deltaTime, true, hitright, out hitright, index, out index);
            checkWall(0.499f, deltaTime, true, hitright, out hitright, index, out index);
            checkWall(-0.499f, deltaTime, true, hitright, out hitright, index, out index);
        }
        // Right edge at x = worldWidth - 1.
        if (scroll.x + velocity.x * (deltaTime * 5) >= hw.worldWidth - 1) {
            velocity.x = 0;
            scroll.x = hw.worldWidth - 1;
            isHit = true;
            hitright = true;
        }
        if (hitright) {
            if (gravity < 2 || gravity == 4) {
                if (!isHit) {
                    velocity = new Vector2(0, velocity.y);
                    // One column left of the hit cell: index 1234 at width 100 gives x = 33.
                    scroll = new Vector2(index % hw.worldWidth - 1, scroll.y);
                    if (inputs[1]) {
                        hitright = false;
                        checkWall(0, deltaTime, true, hitright, out hitright, index, out index);
                        if (!hitright) {
                            if ((change & 1) != 0) {
                                scroll.x = scroll.x + 0.02f;
                                scroll.y = Mathf.Floor(scroll.y + velocity.y * (deltaTime * 15)) + 1;
                            } else if ((change & 2) != 0) {
                                scroll.x = scroll.x + 0.02f;
                                scroll.y = Mathf.Ceil(scroll.y + velocity.y * (deltaTime * 15)) - 1;
                            }
                        }
                    }
                }
            } else if (gravity == 3) {
                if (!isHit) {
                    scroll = new Vector2(index % hw.worldWidth - 1, scroll.y);
                }
                // Jump left with inputs[2] unless hitleft, which was set earlier in this same
                // call.
                if (inputs[2] && !hitleft) {
                    velocity = new Vector2(-2.05f, velocity.y);
                } else {
                    velocity = new Vector2(0, velocity.y);
                }

                hitright = false;
                checkWall(0, deltaTime, true, hitright, out hitright, index, out index);
                if (((change & 1) != 0) || ((change & 2) != 0)) {
                    if (!hitright) {
                        checkWall(0.8f, deltaTime, true, hitright, out hitright, index, out index);
                        if (hitright) {
                            hitright = false;
                            checkWall(-0.8f, deltaTime, true, hitright, out hitright, index, out index);
                            if (hitright) {
                                bool movingDown = velocity.y < 0;
                                velocity.y = 0;
                                // As on the left: vy is cleared first, so y becomes
                                // floor(scroll.y), plus one when not moving down.
                                scroll = new Vector2(scroll.x + 0.02f, Mathf.Floor(scroll.y + velocity.y * (deltaTime * 10)));
                                if (!movingDown) {
                                    scroll.y += 1;
                                }
                            }
                        }
                    }
                }
            } else {
                // Under leftward gravity a right wall acts as a ceiling, handled like the gravity
                // 3 left-wall branch.
                bool vel0 = (velocity.x == 0);
                if (scroll.x != index % hw.worldWidth - 1 && !isHit) {
                    scroll = new Vector2(index % hw.worldWidth - 1, scroll.y);
                }
                velocity = new Vector2(0, velocity.y);
                if (inputs[3]) {
                    hitabove = false;
                    checkAbove(0, deltaTime, hitabove, out hitabove, index, out index);
                    if (!hitabove && !vel0) {
                        scroll.x = Mathf.Ceil(scroll.x + velocity.x * (deltaTime * 15));
                        scroll.y += 0.02f;
                    }
                }
                if (inputs[4]) {
                    grounded = false;
                    checkGrounded(0, deltaTime, grounded, out grounded, index, out index);
                    if (!grounded && !vel0) {
                        scroll.x = Mathf.Ceil(scroll.x + velocity.x * (deltaTime * 15));
                        scroll.y -= 0.02f;
                    }
                }
            }
        } else {
            // Rightward fall under gravity 3, capped at 5.
            if (gravity == 3) {
                if (velocity.x < 5) {
                    velocity += new Vector2(0.6f * (deltaTime * 10), 0);
                }
            } else if (gravity < 2 || gravity == 4) {
                // Rightward walking thrust, eased and clamped at 3.
                if (inputs[1]) {
                    if (velocity.x < 3) {
                        velocity += new Vector2(0.8f * (1 - velocity.x / 3.2f) * (deltaTime * 10), 0);
                    } else {
                        velocity = new Vector2(3, velocity.y);
                    }
                }
            }
        }
    }

    
	/// <summary>
	/// Flips isgod only when the chat panel is closed and the connection's god flag is set; both
	/// objects are found by name on every call.
	/// </summary>
	public void Godmode() {
		guiscript gsc = GameObject.Find("Panel").GetComponent<guiscript>();
        connection con = GameObject.Find("MultiplayerHandler").GetComponent<connection>();
        if (!gsc.chatopen && con.god) {
            isgod = !isgod;
        }
    }
	
    /// <summary>
    /// Casts 0.2 units along +z from z = -1 at pos and reports any collider hit; an exception
    /// counts as no hit.
    /// </summary>
    private bool PosInBlock(Vector2 pos) {
        Ray raydeath = new Ray(new Vector3(pos.x, pos.y, -1), new Vector3(0, 0, 1));
        try {
            RaycastHit raydeathhit;
            if (Physics.Raycast(raydeath, out raydeathhit, 0.2f)) {
                return true;
            }
        } catch {
        }
        return false;
    }

    /// <summary>
    /// One step: choose gravity, compute crossing bits, place the transform, test for overlap,
    /// resolve both axes, then damp speed on axes with no pull or input.
    /// </summary>
    private void SimPhysics() {
        float deltaTime = Time.deltaTime / 4f * dtmul;
        // Cell at the rounded next position: x = 3.2, y = -4.7 at rest gives column floor(3.7) = 3
        // and row -floor(-4.2) = 5, so index 3 + 5 * worldWidth.
        byte ingravity = world[(int)(Mathf.Floor(scroll.x + 0.5f + (velocity.x * deltaTime * 10)) - Mathf.Floor(scroll.y + 0.5f + (velocity.y * deltaTime * 10)) * hw.worldWidth)];
        // Cells 10 to 14 set the mode, 16 keeps the current one, and any other value resets to
        // gravity 0.
        switch (ingravity) {
            case 10:
                gravity = 4; break;
            case 11:
                gravity = 2; break;
            case 12:
                gravity = 1; break;
            case 13:
                gravity = 3; break;
            case 14:
                gravity = 0; break;
            case 16:
				break;
            default:
                gravity = 0; break;
        }
        // God mode overrides the cell with free movement.
        if (isgod) {
            gravity = 4;
        }

		
		
        // Crossing bits for a look-ahead of 1.5 moves: 1 for a lower row, 2 for a higher row, 4
        // for another column. y = -3.9 with vy = -2 at deltaTime 0.004 looks at -4.02, whose floor
        // differs, giving 1.
        byte change = 0;
        if (Mathf.Floor(scroll.y) != Mathf.Floor(scroll.y + (velocity.y * (deltaTime * 15))) && velocity.y < 0) {
            change += 1;
        }
        if (Mathf.Floor(scroll.y) != Mathf.Floor(scroll.y + (velocity.y * (deltaTime * 15))) && velocity.y > 0) {
            change += 2;
        }
        if (Mathf.Floor(scroll.x) != Mathf.Floor(scroll.x + (velocity.x * (deltaTime * 15)))) {
            change += 4;
        }
        bool inblock = false;
		
        // The transform shows the position at the start of the step, before FloorAbove moves
        // scroll.
        this.transform.position = new Vector3(scroll.x, scroll.y, -0.48f);
		this.transform.Find("Aura").rotation = new Quaternion(0,180,0,0);
        if (isgod) {
            this.transform.Find("Aura").rotation = Quaternion.identity;
            // God mode shifts the object one unit toward -z and skips the overlap test.
            this.transform.position = this.transform.position - new Vector3(0, 0, 1);
        } else {
            // Nine probes on a 3x3 grid at ±0.49 around the centre; any hit freezes velocity and
            // skips collision resolution.
            if (PosInBlock(new Vector2(scroll.x, scroll.y))) {
                inblock = true;
            }
            if (PosInBlock(new Vector2(scroll.x, scroll.y + 0.49f))) {
                inblock = true;
            }
            if (PosInBlock(new Vector2(scroll.x, scroll.y - 0.49f))) {
                inblock = true;
            }
            if (PosInBlock(new Vector2(scroll.x - 0.49f, scroll.y + 0.49f))) {
                inblock = true;
            }
            if (PosInBlock(new Vector2(scroll.x - 0.49f, scroll.y - 0.49f))) {
                inblock = true;
            }
            if (PosInBlock(new Vector2(scroll.x - 0.49f, scroll.y))) {
                inblock = true;
            }
            if (PosInBlock(new Vector2(scroll.x + 0.49f, scroll.y - 0.49f))) {
                inblock = true;
            }
            if (PosInBlock(new Vector2(scroll.x + 0.49f, scroll.y + 0.49f))) {
                inblock = true;
            }
            if (PosInBlock(new Vector2(scroll.x + 0.49f, scroll.y))) {
                inblock = true;
            }
        }
        if (!inblock) {
            // FloorAbove applies the move on both axes, so with gravity 0 or 1 the wall checks see
            // the moved position, while sideways and free modes resolve walls before moving.
            if (gravity < 2) {
                FloorAbove(change);
                Walls(change);
            } else {
                Walls(change);
                FloorAbove(change);
            }
        } else {
            velocity = new Vector2(0, 0);
        }
        // Horizontal friction when neither input 0 nor 1 is held: 0.02 per step at deltaTime
        // 0.004, and speeds within ±0.02 stop outright.
        if (gravity < 2 || gravity == 4) {
            if (!inputs[0] && !inputs[1]) {
                if (velocity.x > 0.02f) {
                    velocity += new Vector2(-0.5f * (deltaTime * 10), 0);
                } else if (velocity.x < -0.02f) {
                    velocity += new Vector2(0.5f * (deltaTime * 10), 0);
                } else {
                    velocity = new Vector2(0, velocity.y);
                }
            }
        }
        // Vertical damping for modes 2 to 4 when neither input 3 nor 4 is held, by the same rule
        // as horizontal friction.
        if (gravity > 1 && !inputs[3] && !inputs[4]) {
            if (velocity.y > 0.02f) {
                velocity += new Vector2(0, -0.5f * (deltaTime * 10));
            } else if (velocity.y < -0.02f) {
                velocity += new Vector2(0, 0.5f * (deltaTime * 10));
            } else {
                velocity = new Vector2(velocity.x, 0);
            }
        }
    }
}
