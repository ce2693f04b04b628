// Plays or pauses the video or audio element inside the player stage.
export function togglePlayback(stage) {
    const media = stage?.querySelector("video, audio");
    if (!media) {
        return;
    }

    if (media.paused) {
        media.play();
    } else {
        media.pause();
    }
}
